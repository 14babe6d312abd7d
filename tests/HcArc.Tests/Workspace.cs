/*
 * Creates a temporary folder of input files and runs HcArc.exe in it under mono. The constructor
 * writes six health files into In, and claim files for three of them into Claims. Each claim
 * file's name is its health file's name with c in place of h. Start substitutes placeholders and
 * launches the program, and Run collects its console lines. The static Zips, Entries and Value
 * helpers read back the archives produced, and Dispose deletes Root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;

namespace HcArc.Tests
{
  /**
   * 一時フォルダに入力を書き、HcArc.exe を mono の子プロセスとして動かす
   */
  public class Workspace : IDisposable {
    public const string A = "1234567890", B = "2222222222";   // 健診機関
    public const string X = "12345678", Y = "87654321";       // 保険者

    public static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HcArc.exe");
    public static readonly string SystemFiles = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HcArcSystemFiles");

    /// <summary>
    /// A GUID in "N" format is 32 hex digits without hyphens, giving each instance its own folder.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "hcarc-" + Guid.NewGuid().ToString("N"));
    public readonly string In, Claims;

    /**
     * A/X: 001, 002 (決済あり), 004 (実施区分4、決済なし)  A/Y: 003 (決済なし)
     * B/X: 005 (決済なし)  B/Y: 006 (決済あり)
     */
    public Workspace() {
      In = Dir("in");
      Claims = Dir("claims");
      Health(A, "1", "001", X, "<costAmount value=\"1000\"/><paymentAmount value=\"700\"/>"
                             + "<claimAmount value=\"300\"/><paymentByOtherProgram value=\"50\"/>");
      Health(A, "1", "002", X, "<costAmount value=\"2000\"/><paymentAmount value=\"1400\"/>"
                             + "<claimAmount value=\"600\"/>");
      Health(A, "1", "003", Y, null);
      Health(A, "4", "004", X, null);
      Health(B, "1", "005", X, null);
      Health(B, "1", "006", Y, "<costAmount value=\"500\"/><paymentAmount value=\"350\"/>"
                             + "<claimAmount value=\"150\"/><paymentByOtherProgram value=\"0\"/>");
    }

    private void Health(string institution, string category, string id, string insurer, string claim) {
      // Example: A, "1", "001", X gives 12345678902024040101_001_12345678.xml, prefixed h for
      // health and c for claim.
      string name = institution + "202404010" + category + "_" + id + "_" + insurer + ".xml";
      File.WriteAllText(Path.Combine(In, "h" + name), "<checkup id=\"" + id + "\"/>");
      if (claim != null) {
        File.WriteAllText(Path.Combine(Claims, "c" + name), "<claim id=\"" + id + "\">" + claim + "</claim>");
      }
    }

    public string Dir(string name) {
      return Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
    }

    /**
     * {in} {claims} {root} を置き換えた引数で起動する。カレントフォルダは Root
     */
    public Process Start(string args) {
      // Arguments are split on spaces after substitution, and each word is passed in quotes.
      string[] words = args.Replace("{in}", In).Replace("{claims}", Claims).Replace("{root}", Root)
                           .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      ProcessStartInfo psi = new ProcessStartInfo("mono",
          string.Join(" ", new[] { Exe }.Concat(words).Select(a => "\"" + a + "\"")));
      psi.WorkingDirectory = Root;
      psi.UseShellExecute = false;
      psi.RedirectStandardOutput = true;
      psi.StandardOutputEncoding = Encoding.UTF8;
      // MONO_IOMAP=all lets mono map backslash paths and differences in letter case. The UTF-8
      // LANG and output encoding keep the Japanese messages readable.
      psi.EnvironmentVariables["MONO_IOMAP"] = "all";
      psi.EnvironmentVariables["LANG"] = "C.UTF-8";
      return Process.Start(psi);
    }

    /**
     * 起動して終わるまで待ち、コンソールの行を返す
     */
    public string[] Run(string args) {
      using (Process p = Start(args)) {
        // Reading all output before WaitForExit keeps the child from blocking on a full pipe.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // Empty lines are dropped, so Last() is the last line that has text.
        return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
      }
    }

    /**
     * folder 以下の zip (folder からの相対パス、区切りは /)
     */
    public static string[] Zips(string folder) {
      // folder.Length + 1 removes the folder and its separator. Ordinal sorting keeps the order
      // the same on every system.
      return Directory.GetFiles(folder, "*.zip", SearchOption.AllDirectories)
               .Select(f => f.Substring(folder.Length + 1).Replace('\\', '/'))
               .OrderBy(f => f, StringComparer.Ordinal).ToArray();
    }

    /**
     * zip のエントリ名 (先頭のアーカイブフォルダ名を除く)
     */
    public static string[] Entries(string zip) {
      using (ZipArchive z = ZipFile.OpenRead(zip)) {
        // Drops everything up to the first '/', the archive's top folder. A name with no '/' gives
        // IndexOf -1, so it is kept whole.
        return z.Entries.Select(e => e.FullName.Substring(e.FullName.IndexOf('/') + 1))
                 .OrderBy(n => n, StringComparer.Ordinal).ToArray();
      }
    }

    /**
     * zip の中の文書 (ix08_V08.xml など) の xpath の値
     */
    public static string Value(string zip, string document, string xpath) {
      using (ZipArchive z = ZipFile.OpenRead(zip)) {
        XmlDocument doc = new XmlDocument();
        // Single throws unless exactly one entry ends in "/" + document.
        using (Stream s = z.Entries.Single(e => e.FullName.EndsWith("/" + document)).Open()) {
          doc.Load(s);
        }
        return doc.SelectSingleNode(xpath).Value;
      }
    }

    public void Dispose() {
      try {
        // An IOException while deleting is ignored, so cleanup does not fail the test.
        Directory.Delete(Root, true);
      } catch (IOException) {
      }
    }
  }
}
