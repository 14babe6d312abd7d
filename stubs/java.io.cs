// Stand-in for the Visual J# runtime (vjslib), which no registry serves: only the java.io
// members that FolderHandler calls, handing the work on to System.IO.
using System;
using System.IO;

namespace java.io
{
  /**
   * ファイルへの書き出しストリーム(ZipOutputStream の出力先)
   */
  public class FileOutputStream {
    internal Stream stream;

    public FileOutputStream(string name) {
      stream = new FileStream(name, FileMode.Create, FileAccess.Write);
    }

    public void flush() {
      stream.Flush();
    }

    public void close() {
      stream.Dispose();
    }
  }

  /**
   * ファイルからの読み込みストリーム
   */
  public class FileInputStream {
    private Stream stream;

    public FileInputStream(string name) {
      stream = new FileStream(name, FileMode.Open, FileAccess.Read);
    }

    /**
     * 最大 len バイトを b[off] から読み込む。終端では -1
     */
    public int read(sbyte[] b, int off, int len) {
      // sbyte[] は同じ大きさの byte[] としてそのまま読み書きできる
      int n = stream.Read((byte[])(object)b, off, len);
      return n > 0 ? n : -1;
    }

    public void close() {
      stream.Dispose();
    }
  }
}
