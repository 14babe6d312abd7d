/*
 * Runs HcArc.exe end to end, as a user would, and checks the console lines, the zip files created,
 * and values read from the index and summary documents inside them. xUnit builds a new instance
 * for each test. Each test therefore gets its own Workspace with six health files and three claim
 * files, and Dispose deletes it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using static HcArc.Tests.Workspace;

namespace HcArc.Tests
{
  /**
   * README.md の使い方 (オプション) ごとに HcArc.exe を利用者と同じように動かす
   */
  public class JobTests : IDisposable {
    /// <summary>
    /// A field initializer, so each test instance gets its own temporary Root.
    /// </summary>
    private readonly Workspace w = new Workspace();

    public void Dispose() {
      w.Dispose();
    }

    // 1. 使用方法
    [Fact]
    public void Usage_PrintsUsageThenMissingU1Error() {
      // -h alone prints the usage and then still fails the required -u1 check. The 26 lines
      // include that final error.
      string[] lines = w.Run("-h");
      Assert.Equal("使用方法 V1.22 R20080813", lines[0]);
      Assert.Contains(" -u1 健診情報データディレクトリ(必須)", lines);
      Assert.Equal(26, lines.Length);
      Assert.Equal("エラー -u1　健診データファイルのあるディレクトリ指定がありません.", lines.Last());
    }

    // 2. 全健診機関・全保険者 (出力先とシステム定義は省略時の値)
    [Fact]
    public void ArchiveAll_DefaultFolders_OneZipPerInstitutionAndInsurer() {
      // With no -t, the creation date is today, so the expected names use today's date.
      string date = DateTime.Today.ToString("yyyyMMdd");
      string[] lines = w.Run("-u1 {in} -b 1");
      string output = Path.Combine(w.Root, "HcArcUserOutput");
      // Four archives, one for each institution and insurer pair in the workspace: A/X, A/Y, B/X
      // and B/Y.
      Assert.Equal("アーカイブ処理終了4 個のアーカイブが " + w.Root + "\\HcArcUserOutput に作成されました.", lines.Last());
      // Name pattern: institution_insurer_ + date + send count (0 by default) + _ + category (1 by
      // default). Here that gives A_X_<date>0_1.zip inside a Hokensha-<insurer> folder.
      string ax = "Hokensha-" + X + "/" + A + "_" + X + "_" + date + "0_1.zip";
      Assert.Equal(new[] {
        ax,
        "Hokensha-" + X + "/" + B + "_" + X + "_" + date + "0_1.zip",
        "Hokensha-" + Y + "/" + A + "_" + Y + "_" + date + "0_1.zip",
        "Hokensha-" + Y + "/" + B + "_" + Y + "_" + date + "0_1.zip" }, Zips(output));
      string zip = Path.Combine(output, ax);
      // A/X has files 001, 002 and 004. Only the two category-1 files are stored, renamed as
      // institution + file date + send count + category + six-digit sequence, e.g. 1234567890
      // 20240401 0 1 000001.
      Assert.Equal(new[] {
        "DATA/h12345678902024040101000001.xml", "DATA/h12345678902024040101000002.xml",
        "XSD/coreschemas/datatypes.xsd", "XSD/ix08_V08.xsd", "XSD/su08_V08.xsd", "ix08_V08.xml" },
        Entries(zip));
      Assert.Equal("1", Value(zip, "ix08_V08.xml", "/index/interactionType/@code"));
      Assert.Equal(date, Value(zip, "ix08_V08.xml", "/index/creationTime/@value"));
      Assert.Equal(A, Value(zip, "ix08_V08.xml", "/index/sender/id/@extension"));
      Assert.Equal(X, Value(zip, "ix08_V08.xml", "/index/receiver/id/@extension"));
      Assert.Equal("1", Value(zip, "ix08_V08.xml", "/index/serviceEventType/@code"));
      // The record count matches the two DATA entries.
      Assert.Equal("2", Value(zip, "ix08_V08.xml", "/index/totalRecordCount/@value"));
      // The default work folder does not remain after the run.
      Assert.False(Directory.Exists(Path.Combine(output, "HcArcUserWork")));
    }

    // 3. 決済データ: CLAIMS と集計情報 (合計は決済ファイルから、ない要素は 0)
    [Fact]
    public void Claims_AddClaimsAndSummaryTotals() {
      string output = w.Dir("out");
      w.Run("-u1 {in} -u2 {claims} -b 1 -o " + output + " -e " + SystemFiles + " -t 20240501");
      // -t replaces today's date in the archive name.
      string zip = Path.Combine(output, "Hokensha-" + X, A + "_" + X + "_202405010_1.zip");
      string[] entries = Entries(zip);
      Assert.Equal(new[] { "CLAIMS/c12345678902024040101000001.xml", "CLAIMS/c12345678902024040101000002.xml" },
                   entries.Where(e => e.StartsWith("CLAIMS/")));
      Assert.Contains("su08_V08.xml", entries);
      Assert.Contains("XSD/coreschemas/datatypes.xsd", entries);
      // 4 counts 2 DATA files plus 2 CLAIMS files.
      Assert.Equal("4", Value(zip, "ix08_V08.xml", "/index/totalRecordCount/@value"));
      // Two claim files for A/X, 001 and 002. Totals: cost 1000+2000=3000, payment 700+1400=2100,
      // claim 300+600=900. paymentByOtherProgram is 50+0, because 002 lacks the element.
      Assert.Equal("2", Value(zip, "su08_V08.xml", "/summary/totalSubjectCount/@value"));
      Assert.Equal("3000", Value(zip, "su08_V08.xml", "/summary/totalCostAmount/@value"));
      Assert.Equal("2100", Value(zip, "su08_V08.xml", "/summary/totalPaymentAmount/@value"));
      Assert.Equal("900", Value(zip, "su08_V08.xml", "/summary/totalClaimAmount/@value"));
      Assert.Equal("50", Value(zip, "su08_V08.xml", "/summary/totalPaymentByOtherProgram/@value"));
      // 決済ファイルは対応する健診ファイルと同じ番号で格納される
      foreach (string claim in entries.Where(e => e.StartsWith("CLAIMS/"))) {
        // Strips the CLAIMS/c prefix and puts h in front, so c1234...000001.xml pairs with
        // h1234...000001.xml.
        string health = "h" + claim.Substring("CLAIMS/c".Length);
        Assert.Equal(Value(zip, health, "/checkup/@id"), Value(zip, Path.GetFileName(claim), "/claim/@id"));
      }
    }

    // 3. -y: 決済ファイルのない健診ファイルはアーカイブしない
    [Fact]
    public void ClaimsFirst_LeavesOutHealthFilesWithoutClaim() {
      string output = w.Dir("out");
      // Only 001 and 002 (A/X) and 006 (B/Y) have claims. A/Y and B/X are left with nothing to
      // archive, so two archives remain.
      string[] lines = w.Run("-u1 {in} -u2 {claims} -b 1 -o " + output + " -t 20240501 -y");
      Assert.Equal("アーカイブ処理終了2 個のアーカイブが " + output + " に作成されました.", lines.Last());
      Assert.Equal(new[] {
        "Hokensha-" + X + "/" + A + "_" + X + "_202405010_1.zip",
        "Hokensha-" + Y + "/" + B + "_" + Y + "_202405010_1.zip" }, Zips(output));
      string zip = Path.Combine(output, Zips(output)[0]);
      // Both A/X health files with claims are kept.
      Assert.Equal(2, Entries(zip).Count(e => e.StartsWith("DATA/")));
    }

    // 4. 健診機関 (-i)・保険者 (-g) での仕分け、値なしは 0000000000/00000000 (個人テスト用)
    [Fact]
    public void Sorting_ByInstitutionInsurerOrIndividualFolder() {
      string byInstitution = w.Dir("i");
      // -i A keeps only institution A's archives, one for each of its insurers.
      w.Run("-u1 {in} -b 1 -t 20240501 -o " + byInstitution + " -i " + A);
      Assert.Equal(new[] {
        "Hokensha-" + X + "/" + A + "_" + X + "_202405010_1.zip",
        "Hokensha-" + Y + "/" + A + "_" + Y + "_202405010_1.zip" }, Zips(byInstitution));

      string byInsurer = w.Dir("g");
      // -g X keeps only insurer X's archives, one for each institution.
      w.Run("-u1 {in} -b 1 -t 20240501 -o " + byInsurer + " -g " + X);
      Assert.Equal(new[] {
        "Hokensha-" + X + "/" + A + "_" + X + "_202405010_1.zip",
        "Hokensha-" + X + "/" + B + "_" + X + "_202405010_1.zip" }, Zips(byInsurer));

      string individual = w.Dir("0");
      // With -i and -g given no value, all files go into one archive named by -I and -G, without a
      // Hokensha- folder. Five of the six health files are category 1; 004 is category 4 and is
      // left out.
      w.Run("-u1 {in} -b 1 -t 20240501 -o " + individual + " -i -g -I 11111111 -G " + Y);
      Assert.Equal(new[] { "11111111_" + Y + "_202405010_1.zip" }, Zips(individual));
      Assert.Equal(5, Entries(Path.Combine(individual, Zips(individual)[0])).Count(e => e.StartsWith("DATA/")));
    }

    // 5. 提出元 (-I) と提出先 (-G): CreateArchiveFolder の分岐ごとのアーカイブ名と提出先番号
    [Theory]
    [InlineData("-G 91234567", "91234567",
                "Hokensha-12345678/1234567890_91234567_202405010_1.zip Hokensha-12345678/2222222222_91234567_202405010_1.zip "
                + "Hokensha-87654321/1234567890_91234567_202405010_1.zip Hokensha-87654321/2222222222_91234567_202405010_1.zip")]
    [InlineData("-I 2222222222 -G 91234567", "91234567",
                "Hokensha-12345678/2222222222_91234567_202405010_1.zip Hokensha-87654321/2222222222_91234567_202405010_1.zip")]
    [InlineData("-G 12345678", "12345678",
                "Hokensha-12345678/1234567890_12345678_202405010_1.zip Hokensha-12345678/2222222222_12345678_202405010_1.zip")]
    [InlineData("-I 2222222222 -G 87654321", "87654321", "Hokensha-87654321/2222222222_87654321_202405010_1.zip")]
    [InlineData("-G 1310001", "1310001",
                "Hokensha-12345678/1234567890_1310001_202405010_1.zip Hokensha-12345678/2222222222_1310001_202405010_1.zip "
                + "Hokensha-87654321/1234567890_1310001_202405010_1.zip Hokensha-87654321/2222222222_1310001_202405010_1.zip")]
    [InlineData("-I 1234567890 -G 1310001", "1310001",
                "Hokensha-12345678/1234567890_1310001_202405010_1.zip Hokensha-87654321/1234567890_1310001_202405010_1.zip")]
    [InlineData("-g -I 1234567890 -G", "0", "1234567890_202405010_1.zip")]
    public void SubmitterAndRecipient_NameAndFillArchives(string options, string recipient, string zips) {
      // The cases cover -G alone, -I with -G, a -G equal to an existing insurer, a 7-digit -G, and
      // -G with no value. With no value, the receiver becomes 0 and the name has no recipient
      // part.
      string output = w.Dir("out");
      w.Run("-u1 {in} -b 1 -t 20240501 -o " + output + " " + options);
      Assert.Equal(zips.Split(' '), Zips(output));
      foreach (string zip in Zips(output)) {
        string path = Path.Combine(output, zip);
        // The sender id in the index must be the first field of the archive name.
        Assert.Equal(Path.GetFileName(zip).Split('_')[0], Value(path, "ix08_V08.xml", "/index/sender/id/@extension"));
        Assert.Equal(recipient, Value(path, "ix08_V08.xml", "/index/receiver/id/@extension"));
        Assert.Contains(Entries(path), e => e.StartsWith("DATA/"));
      }
    }

    // 6. 出力の指定: -z -x -a -w -p -t -c -j
    [Fact]
    public void OutputOptions_FolderWithoutZipOrSchemas() {
      string output = w.Dir("out");
      string work = Path.Combine(w.Root, "work");
      // -z leaves a folder instead of a zip, and -x leaves out schemas. -w sets the work folder,
      // -p replaces the Hokensha- prefix, -c 2 sets the send count and -j 4 the category.
      w.Run("-u1 {in} -b 1 -o " + output + " -i " + A + " -z -x -a -w " + work + " -p Pre- -t 20240501 -c 2 -j 4");
      Assert.Empty(Zips(output));
      // The name pattern gives A_X_20240501 + 2 + _4.
      string folder = Path.Combine(output, "Pre-" + X, "unzips", A + "_" + X + "_202405012_4");
      // Only 004 is category 4. Its stored name is A + 20240401 + 2 + 4 + 000001, keeping the
      // file's own date.
      Assert.Equal(new[] { "h12345678902024040124000001.xml" },
                   Directory.GetFiles(Path.Combine(folder, "DATA")).Select(Path.GetFileName));
      Assert.False(Directory.Exists(Path.Combine(folder, "XSD")));
      string index = File.ReadAllText(Path.Combine(folder, "ix08_V08.xml"));
      Assert.Contains("<creationTime value=\"20240501\" />", index);
      Assert.Contains("<serviceEventType code=\"4\" />", index);
      // The work folder keeps the original file name under institution/insurer/DATA.
      Assert.True(File.Exists(Path.Combine(work, A, X, "DATA", "h" + A + "2024040104_004_" + X + ".xml")));
      // 全健診機関: 同じ保険者の unzips に両方の健診機関のフォルダが残る
      string all = w.Dir("all");
      w.Run("-u1 {in} -b 1 -o " + all + " -z -t 20240501");
      Assert.Equal(new[] { A + "_" + X + "_202405010_1", B + "_" + X + "_202405010_1" },
                   Directory.GetDirectories(Path.Combine(all, "Hokensha-" + X, "unzips"))
                            .Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
    }

    // 6. -T: 提出年月日がファイル名の日付も置き換える
    [Fact]
    public void ReportDateT_ReplacesDateInFileNames() {
      string output = w.Dir("out");
      // -T 20240501 with -c 1 changes both the archive name and the entry names.
      w.Run("-u1 {in} -b 1 -o " + output + " -i " + A + " -g " + Y + " -T 20240501 -c 1");
      string zip = Path.Combine(output, "Hokensha-" + Y, A + "_" + Y + "_202405011_1.zip");
      // Entry name: A + 20240501 (the -T date) + 1 (send count) + 1 (category) + 000001.
      Assert.Contains("DATA/h12345678902024050111000001.xml", Entries(zip));
    }

    // 7. -m 2: 結果をメッセージボックスで示す (Xvfb の上で。題名は「終了」、Enter で閉じる)
    [Fact]
    public void WindowsMode_ShowsResultInMessageBox() {
      string output = w.Dir("out");
      using (Process p = w.Start("-u1 {in} -b 1 -o " + output + " -i " + A + " -g " + X + " -m 2")) {
        // xdotool waits for a window named OK, then prints the name of a visible window whose
        // title has a character outside printable ASCII. It then focuses the OK window and presses
        // Return. timeout ends it after 60 seconds.
        ProcessStartInfo xdotool = new ProcessStartInfo("timeout",
            "60 xdotool search --sync --name ^OK$ search --onlyvisible --name \"[^ -~]\" getwindowname %1"
            + " search --name ^OK$ windowfocus --sync %1 key Return");
        xdotool.UseShellExecute = false;
        xdotool.RedirectStandardOutput = true;
        xdotool.StandardOutputEncoding = System.Text.Encoding.UTF8;
        string title;
        using (Process x = Process.Start(xdotool)) {
          title = x.StandardOutput.ReadToEnd().Trim();
          x.WaitForExit();
        }
        // The console is read after the box is closed, and the run must then end within 30
        // seconds.
        string console = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(30000));
        Assert.Equal("終了", title);
        // In mode 2 the result goes to the message box, not the console.
        Assert.DoesNotContain("アーカイブ処理終了", console);
        Assert.Single(Zips(output));
      }
    }

    // 9. オプションの誤り: エラーを示し、何もアーカイブしない
    [Fact]
    public void OptionMistakes_ReportErrorAndArchiveNothing() {
      // Each row pairs arguments with the expected last console line. Each case gets its own
      // output folder, so Empty(Zips) checks only that run.
      string[,] cases = {
        { "-u1 {in} -b 1 -i 123", "エラー -i 健診機関番号は10桁数字でなければなりません。" },
        { "-u1 {in} -b", "エラー -b のあとに値がありません" },
        { "-u1 {root}/nothing -b 1", "エラー -u1 指定した健診データディレクトリ存在していません" },
        { "-u1 {in}", "エラー -b オプションでファイル交換種別コードの設定が必須です." },
        { "-u1 {in} -b 1 -I 123456789", "エラー -I 提出元機関番号は8桁か10桁数字でなければなりません。" },
        { "-u1 {in} -b 1 -G 1234567a", "エラー -G　提出先機関番号は7桁か8桁でなければなりません。" },
        { "-u1 {in} -b 1 -j 5", "エラー -j　実施区分は１から４の１桁数字でなければなりません。" },
        { "-u1 {in} -b 1 -c x", "エラー -c　同日内送信回数は０以上９以下の１桁数字でなければなりません。" },
        { "-u1 {in} -b 1 -e {root}/nothing", "エラー -e 指定したディレクトリは存在していません" },
        { "-u1 {in} -b 1 -t 20241301", "アーカイブ処理エラー：コード=-5" },
        { "-u1 {in} -b 1 -g 1234567890", "エラー -g 保険者番号の8桁数字でなければなりません。" },
        { "-u1 {in} -b 1 -s 1234567", "エラー -s ファイル順番号の開始番号は6桁以内の数字でなければなりません。" },
        { "-u1 {in} -b 1 -m 5", "エラー -m 実行モード指定が１でも２でもありません" },
        { "-u1 {in} -b 1 -e {root}", "アーカイブ処理終了.なんらかの理由でアーカイブファイルが作成されませんでした." },
      };
      for (int i = 0; i < cases.GetLength(0); i++) {
        string output = w.Dir("out" + i);
        // -o is appended so that no case writes to the default output folder.
        Assert.Equal(cases[i, 1], w.Run(cases[i, 0] + " -o " + output).Last());
        Assert.Empty(Zips(output));
      }
      // -s は6桁まで受け付ける (未実装なので値は使われない)
      string accepted = w.Dir("s");
      // The -s value here is six digits, which is accepted.
      Assert.Equal("アーカイブ処理終了4 個のアーカイブが " + accepted + " に作成されました.",
                   w.Run("-u1 {in} -b 1 -s 123456 -o " + accepted).Last());
    }
  }
}
