/*
 * Wraps two Win32 mpr.dll calls. One reads the UNC path mapped to a drive letter. The other
 * connects to a share with no drive letter, using the logged-on user's credentials. Both
 * declarations use Unicode to match NETRESOURCE. NETRESOURCE is laid out sequentially, so its
 * field order must stay as it is.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace HcArc
{
  /**
  * ネットワークドライブ管理
  * mpr.dll の WNet 関数でドライブ文字と共有フォルダ(UNCパス)を扱う
  */
  public class WNetUse {

    /**
     * WNetAddConnection2 に渡す接続先情報
     */
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private class NETRESOURCE {
      /// <summary>
      /// NETRESOURCE is a class, so it is marshalled by reference, as the native function expects a
      /// pointer. Only the type and remote name are set by Connect.
      /// </summary>
      public int dwScope = 0;
      public int dwType = RESOURCETYPE_DISK;
      public int dwDisplayType = 0;
      public int dwUsage = 0;
      public string lpLocalName = null;
      public string lpRemoteName = null;
      public string lpComment = null;
      public string lpProvider = null;
    }

    private const int RESOURCETYPE_DISK = 1;

    [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
    private static extern int WNetGetConnection(string lpLocalName, StringBuilder lpRemoteName, ref int lpnLength);

    [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
    private static extern int WNetAddConnection2(NETRESOURCE lpNetResource, string lpPassword, string lpUserName, int dwFlags);

    /**
     * ドライブ文字("Z:")にマップされている共有フォルダのUNCパスを返す
     * マップされていないとき、取得できなかったときは ""
     */
    public string GetNetPathFromLocalDevice(string drive) {
      // The buffer holds 1024 characters. length passes that size in and can come back changed.
      // Any nonzero result, for example drive not mapped or buffer too small, yields "".
      StringBuilder remote = new StringBuilder(1024);
      int length = remote.Capacity;
      if (WNetGetConnection(drive, remote, ref length) != 0) {
        return "";
      }
      return remote.ToString();
    }

    /**
     * 共有フォルダへデフォルトユーザ・パスワードで接続する
     * 戻り値は Win32 のエラーコード (0: 成功)
     */
    public int Connect(string uncPath) {
      NETRESOURCE nr = new NETRESOURCE();
      nr.lpRemoteName = uncPath;
      // A null local name assigns no drive letter. A null password and user name use the current
      // user's. Flags are 0.
      return WNetAddConnection2(nr, null, null, 0);
    }

    /**
     * ディレクトリの存在確認(ローカル、ネットワークとも)
     */
    public bool DirectoryExists(string path) {
      return System.IO.Directory.Exists(path);
    }
  }
}
