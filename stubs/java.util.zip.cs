// Stand-in for the Visual J# runtime (vjslib), which no registry serves: only the
// java.util.zip members that FolderHandler calls, handing the work on to
// System.IO.Compression.ZipArchive.
using System;
using System.IO;
using System.IO.Compression;

namespace java.util.zip
{
  /**
   * zip の1エントリ(名前と圧縮方式)
   */
  public class ZipEntry {
    public const int DEFLATED = 8;

    internal string name;
    internal int method = DEFLATED;

    public ZipEntry(string name) {
      this.name = name;
    }

    public void setMethod(int method) {
      this.method = method;
    }
  }

  /**
   * エントリを順に書き込む zip 出力ストリーム
   */
  public class ZipOutputStream {
    private ZipArchive archive;
    private Stream entryStream;

    public ZipOutputStream(java.io.FileOutputStream output) {
      archive = new ZipArchive(output.stream, ZipArchiveMode.Create, true);
    }

    public void putNextEntry(ZipEntry e) {
      closeEntry();
      CompressionLevel level = e.method == ZipEntry.DEFLATED
                                 ? CompressionLevel.Optimal : CompressionLevel.NoCompression;
      entryStream = archive.CreateEntry(e.name, level).Open();
    }

    public void write(sbyte[] b, int off, int len) {
      entryStream.Write((byte[])(object)b, off, len);
    }

    public void closeEntry() {
      if (entryStream != null) {
        entryStream.Dispose();
        entryStream = null;
      }
    }

    public void close() {
      closeEntry();
      archive.Dispose();
    }
  }
}
