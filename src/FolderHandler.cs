/*
 * Stages health-check XML files (h*.xml) and their matching claim files (c*.xml) into a working
 * folder tree, then packs chosen branches of that tree into output folders and, optionally, zip
 * archives. The constructor prepares the working folder. FolderMng then runs KcFolderMng, which
 * groups source files under <working>/<10-character number>/DATA and CLAIMS. It then runs
 * InsFolderMng, which splits each of those groups into <8-character number>/DATA and CLAIMS
 * subfolders. SetParameter must run before CreateArchiveFolder, which picks working subfolders
 * from the lengths and values of _dNo and _sNo and passes each one to ArchiveEachFolder.
 * ArchiveEachFolder renames the files into an "unzips" staging folder, generates the index and
 * summary documents, adds schemas and zips the result.
 */
using System;
using System.IO;

namespace HcArc
{
  /**
  * 健診・決済ひとまとめフォルダ処理
  */
  public class FolderHandler {


    /**
     * 作業用フォルダ設定
     */
    private string _workingFolder;

    /**
     * 機能フォルダ設定
     */
    private string _systemFolder;
    /**
     * ファイル移動フラグ
     * true: ファイル移動, false: ファイルコピー
     */
    private bool moveFlag; // default false;

    /**
     * 決済ファイル優先フラグ
     * true; 決済ファイルがないデータは作業フォルダに配置しない
     * false: 健診データのみでも作業フォルダに配置する
     */
    private bool _ccPrimary; // default false;

    /**
     * 作業用フォルダにファイルを作成するときに、フォルダをクリーンしないモード
     * true: クリーンしない
     * false: クリーンする
     */
    private bool _appendFiles; // default false;

    /**
     * 健診者番号(作成対象)
     */
    private string _sNo;
    /**
     * 保険者番号(作成対象)
     */
    private string _dNo;


    /// <summary>
    /// Compared with the single character at index 20 of each h*.xml name in ArchiveEachFolder, so
    /// only a one-character value can ever match. It is also appended to the staged folder name and
    /// passed to both document generators.
    /// </summary>
    private string _jKubun;

    /**
     * 診療年月日(作成対象)
     */
    private string _rDate;

    /**
     * true: 健診データのXMLファイルの診療年月の部分を _rDateで置き換える。
     * false: 健診データのXMLファイルをそのまま使う。
     */
    private bool _forceDate;

    /**
     * 本日送付の回数
     * 0: 1回目
     * 1:2回目
     * 2:3回目
     */
    private string _todaysTimes;

    /**
     * ファイル名のY 1～16を想定
     */
    private string _interActionType;

    /**
     * zip作成フラグ
     * true: 作成する
     * false: 作成しない
     **/
    private bool _zipOn;

    /**
     * スキーマを書き出すフラグ
     * true: 書き出す
     * false: 書き出さない
     **/
    private bool _outSchema;



    /**
     * 保険者データフォルダの先頭文字列
     */
    private string _hokenshaPrefix = "Hokensha-";

    /**
     * この実行で削除済みの一時展開用フォルダ
     * 同じ保険者フォルダを複数の健診機関で使うので、削除は最初の1回だけ
     */
    private System.Collections.Generic.HashSet<string> _clearedUnzipFolders = new System.Collections.Generic.HashSet<string>();

    /// <summary>
    /// A null or empty argument is ignored and "Hokensha-" stays in force. The prefix is also how
    /// ArchiveEachFolder recognises the "00000000" target, so it must be set before
    /// CreateArchiveFolder runs.
    /// </summary>
    public void SetHokenshaPrefix(string prf) {
      if (prf == null) {
        return;
      }
      if (prf.Length > 0) {
        _hokenshaPrefix = prf;
      }
    }

    /**
     * 健診機関番号が指定されないときの健診機関番号のかわり：個人テスト用
     */
    private string defFolder = "0000000000";


    /**
     * コンストラクタ
     */
    public FolderHandler(
                         string systemFolder, 
                         string wk, 
                         bool move, 
                         bool ccPrimary, 
                         bool appendFiles) {
      _workingFolder= wk;
      _systemFolder = systemFolder;
      moveFlag = move;
      // Unless appending, the whole working tree is deleted recursively, so each run starts empty.
      // When appending, earlier staged folders remain, and KcFolderMng's pass over all numbers
      // skips any number whose DATA folder already exists.
      if (!appendFiles) {
        if (System.IO.Directory.Exists(_workingFolder)) {
          System.IO.Directory.Delete(_workingFolder, true);
        }
      }
      // Recreates the working folder after the deletion, or makes sure it exists when appending;
      // the returned flag is not needed here.
      MakeFolder(_workingFolder);
      _ccPrimary = ccPrimary;
      _appendFiles = appendFiles;
    }

    /**
     * パラメータの設定
     * 
     */
    public void SetParameter(string sNo,
                             string dNo,
                             string jKubun,
                             string rDate,
                             bool forceDate,
                             string tTimes,
                             string interActionType) {
      // Only stores the values; nothing is checked here. _rDate is validated later in
      // CreateArchiveFolder, and the lengths of _dNo and _sNo choose its branches. Only the first
      // character of tTimes is ever used, and an empty value is later replaced by "0". All of
      // these must be non-null, because CreateArchiveFolder and ArchiveEachFolder read their
      // Length.
      _sNo = sNo;
      _dNo = dNo;
      _jKubun = jKubun;
      _rDate = rDate;
      _forceDate = forceDate;
      _todaysTimes = tTimes;
      _interActionType = interActionType;
    }

    /**
     * 保険者フォルダの作成
     */
    public int CreateArchiveFolder(string outputFolder, bool zipOn, bool outSchema) {
      // Each later block is a separate if keyed on _dNo: 8 characters starting with '9', 8
      // characters otherwise, 7 characters, exactly "0", or empty. The two 8-character tests
      // exclude each other by the first character, so at most one block runs per call. "00000000"
      // and any other length match none, and the method returns 0. The result counts working
      // subfolders for which ArchiveEachFolder returned a positive file count, not files.
      _zipOn = zipOn;
      _outSchema = outSchema;
      // 診療年月日_rDataが指定されていない場合は、
      // 当日をわりふる
      if (_rDate.Length == 0) {
        // InvariantInfo keeps the eight digits in the Gregorian yyyyMMdd form whatever the
        // machine's culture is.
        _rDate = System.DateTime.Today.ToString("yyyyMMdd", 
                    System.Globalization.DateTimeFormatInfo.InvariantInfo);
      } else {
        // _rDate が指定されている場合には形式チェックを行う。
        if (!DateFormatCheck(_rDate)) {
          // 形式エラー
          return -5;
        }
      }

      // Incremented once per working subfolder that produced at least one archived health file;
      // negative error codes and zero results are not counted.
      int archivedHokenshaCount = 0;
      int archivedKojinCount = 0;

      // With an 8-character _dNo starting with '9' and an empty or 8-character _sNo, every
      // 10-character folder except defFolder is walked, and every 8-character subfolder in it is
      // archived under _dNo. The sNo passed on is _sNo when it has 8 characters, otherwise the
      // folder name; for example, with empty _sNo, folder "1234567890" gives sNo "1234567890".
      if (_dNo.Length == 8 && _dNo[0] == '9') {
        if ( _sNo.Length == 0 || _sNo.Length == 8 ) {
          // 全保険者、全個人対象（本人確認用)の処理
          string[] kenshinFolders = Directory.GetDirectories(_workingFolder);
          foreach (string fo in kenshinFolders) {
            string kenshinNo = System.IO.Path.GetFileName(fo);
            if (kenshinNo.Length == 10
                && kenshinNo != defFolder) {  // 個人テスト用フォルダはスルー
              string[] hokens = Directory.GetDirectories(fo);
              foreach (string foHoken in hokens) {
                string hokenNo = System.IO.Path.GetFileName(foHoken);
                if (hokenNo.Length == 8) {
                  string dNo = _dNo;
                  if (dNo.Length == 8) {
                    string sNo;
                    if (_sNo.Length == 8) {
                      sNo = _sNo;
                    } else {
                      sNo = kenshinNo;
                    }
                    // The output is outputFolder\<prefix><subfolder name>, e.g.
                    // out\Hokensha-12345678. The same subfolder name under different 10-character
                    // folders lands in the same output and staging folder, which is why
                    // ArchiveEachFolder clears staging only once.
                    int ac = ArchiveEachFolder(foHoken,
                          outputFolder + "\\" + _hokenshaPrefix + hokenNo, sNo, dNo);
                    if (ac > 0) {
                      archivedHokenshaCount++;
                      archivedKojinCount +=ac;
                    }
                  }
                }
              } // 保険制度番号ループ
            }  // 健保制度フォルダ名チェック
          }  // 健診機関フォルダループ
        } else if (_sNo.Length == 10 ) {
          // 健診機関番号を指定した、全個人、全保険者指定の抽出

          if (Directory.Exists(_workingFolder + "\\" + _sNo )) {
            // 健診機関番号を指定した保険者データ抽出
            string fo = _workingFolder + "\\" + _sNo;
            // Unlike the walk above, this branch does not exclude defFolder, so naming
            // "0000000000" in _sNo archives the individual-test folder too.
            string kenshinNo = System.IO.Path.GetFileName(fo);
            if (kenshinNo.Length == 10) {
              string[] hokens = Directory.GetDirectories(fo);
              foreach (string foHoken in hokens) {
                string hokenNo = System.IO.Path.GetFileName(foHoken);
                if (hokenNo.Length == 8) {
                  string sNo = kenshinNo;
                  string dNo = _dNo;
                  int ac = ArchiveEachFolder(foHoken,
                          outputFolder + "\\" + _hokenshaPrefix + hokenNo, sNo, dNo);

                  if (ac > 0) {
                    archivedHokenshaCount++;
                    archivedKojinCount += ac;
                  }
                }
              }
            }
          }
        }
      }
      // For an 8-character _dNo that does not start with '9' and is not all zeros, only the
      // subfolder named exactly _dNo is taken from each chosen 10-character folder, not every
      // 8-character subfolder.
      if (_dNo.Length == 8 ) {
        if (_dNo != "00000000" && _dNo[0] != '9') {
          // 全個人を対象にいたす保険者番号を指定した保険者データ抽出
          if (_sNo.Length == 0 ) {
            string[] kenshinFolders = System.IO.Directory.GetDirectories(_workingFolder);
            foreach (string fo in kenshinFolders) {
              string kenshinNo = System.IO.Path.GetFileName(fo);
              if (kenshinNo.Length == 10 && kenshinNo != defFolder) { 
                // 個人テスト用フォルダはスルー
                string hokenFolderPath = fo + "\\" + _dNo;
                if (Directory.Exists(hokenFolderPath)) {
                  string sNo = kenshinNo;
                  string dNo = _dNo;
                  int ac = ArchiveEachFolder(hokenFolderPath,
                     outputFolder + "\\" + _hokenshaPrefix + System.IO.Path.GetFileName(hokenFolderPath), sNo, dNo);
                  if (ac > 0) {
                    archivedHokenshaCount++;
                    archivedKojinCount += ac;
                  }
                }
              }
            }
          } else if (_sNo.Length == 10) {
            if (Directory.Exists(_workingFolder + "\\" + _sNo )) {
              // 健診機関番号を指定した保険者データ抽出
              string fo = _workingFolder + "\\" + _sNo;
              string kenshinNo = System.IO.Path.GetFileName(fo);
              if (kenshinNo.Length == 10 ) {
                string hokenFolderPath = fo + "\\" + _dNo;
                if (Directory.Exists(hokenFolderPath)) {
                  string sNo = kenshinNo;
                  string dNo = _dNo;
                  int ac = ArchiveEachFolder(hokenFolderPath,
                       outputFolder + "\\" + _hokenshaPrefix + System.IO.Path.GetFileName(hokenFolderPath),
                        sNo, dNo);
                  if (ac > 0) {
                    archivedHokenshaCount++;
                    archivedKojinCount += ac;
                  }
                }
              }
            }
          } else if (_sNo.Length == 8) { 
            // With an 8-character _sNo the source is always the fixed path
            // <working>\0000000000\00000000, archived with _sNo as ssNo. Its output name ends in
            // "00000000", so ArchiveEachFolder writes straight into outputFolder.
            if (_sNo != "00000000") {
              // 本人用
              if (Directory.Exists(_workingFolder + "\\" + defFolder)) {
                string fo = _workingFolder + "\\" + defFolder;
                if (Directory.Exists(fo + "\\00000000")) {
                  string hokenFolderPath = fo + "\\00000000";
                  string sNo = _sNo;
                  string dNo = _dNo;
                  if (dNo.Length == 8) {
                    int ac = ArchiveEachFolder(hokenFolderPath,
                       outputFolder + "\\" + _hokenshaPrefix + System.IO.Path.GetFileName(hokenFolderPath), sNo, dNo);
                    if (ac > 0) {
                      archivedHokenshaCount++;
                      archivedKojinCount += ac;
                    }
                  }
                }
              }
            }
          }
        }
      }
      // dNo が 7桁指定の場合は、
      // sNoが指定されていないときは、全健診機関の保険者フォルダを対象にする
      // sNoが指定されているときは、指定された健診機関の保険者フォルダを対象にする

      if (_dNo.Length == 7) {
        // With a 7-character _dNo, every 8-character subfolder, "00000000" included, is archived
        // under the 7-character _dNo. The staged name therefore carries _dNo rather than the
        // subfolder name, while the output folder still uses the subfolder name.
        if (_sNo.Length == 0) {
          string[] kenshinFolders = Directory.GetDirectories(_workingFolder);
          foreach (string fo in kenshinFolders) {
            string kenshinNo = System.IO.Path.GetFileName(fo);
            if (kenshinNo.Length == 10 && kenshinNo != defFolder) { 
              // 個人テスト用フォルダはスルー
              string[] hokens = Directory.GetDirectories(fo);
              foreach (string hokenFolderPath in hokens) {
                string hokenNo = System.IO.Path.GetFileName(hokenFolderPath);
                if (hokenNo.Length == 8) {
                  string sNo = kenshinNo;
                  string dNo = _dNo;

                  int ac = ArchiveEachFolder(hokenFolderPath,
                     outputFolder + "\\" + _hokenshaPrefix + hokenNo, sNo, dNo);
                  if (ac > 0) {
                    archivedHokenshaCount++;
                    archivedKojinCount += ac;
                  }
                }
              }
            }
          }
        } else if (_sNo.Length == 10) {
          if (Directory.Exists(_workingFolder + "\\" + _sNo )) {
            // 健診機関番号を指定した保険者データ抽出
            string fo = _workingFolder + "\\" + _sNo;
            string kenshinNo = System.IO.Path.GetFileName(fo);
            if (kenshinNo.Length == 10) {
              string[] hokens = Directory.GetDirectories(fo);
              foreach (string hokenFolderPath in hokens) {
                string hokenNo = System.IO.Path.GetFileName(hokenFolderPath);
                if (hokenNo.Length == 8) {
                  string sNo = kenshinNo;
                  string dNo = _dNo;
                  int ac = ArchiveEachFolder(hokenFolderPath,
                    outputFolder + "\\" + _hokenshaPrefix + hokenNo, sNo, dNo);
                  if (ac > 0) {
                    archivedHokenshaCount++;
                    archivedKojinCount += ac;
                  }
                }
              }
            }
          }
        }
      }

      /**
       * 健診機関としては紐付くが、保険者としてはない決済データの対象フォルダ
       */

      if (_dNo == "0") {
        // "0" is honoured only together with a 10-character _sNo. Only <working>\<_sNo>\00000000
        // is archived, with ddNo "0", so the staged name has no second number and the output goes
        // directly to outputFolder.
        if (_sNo.Length == 10) {
          if (Directory.Exists(_workingFolder + "\\" + _sNo )) {
            string fo = _workingFolder + "\\" + _sNo;
            string kenshinNo = System.IO.Path.GetFileName(fo);
            string hokenFolderPath;
            string hokenNo = "00000000";

            if (kenshinNo.Length == 10) {
              hokenFolderPath = fo + "\\" + hokenNo;
              if (Directory.Exists(hokenFolderPath)) {
                string sNo = kenshinNo;
                string dNo = "0";
                int ac = ArchiveEachFolder(hokenFolderPath,
                     outputFolder + "\\" + _hokenshaPrefix + System.IO.Path.GetFileName(hokenFolderPath), sNo, dNo);
                if (ac > 0) {
                  archivedHokenshaCount++;
                  archivedKojinCount += ac;
                }
              }
            }
          }
        }
      }


      /**
       * 健診機関番号、保険者番号が指定されていないときは、
       * 全個人、決済データの対象になる。
       * 健診機関番号にフォルダにも00000000は健診機関番号に紐付かない決済データ
       */
      if (_dNo.Length == 0) {
        // 全健診機関、全保険者、全個人対象にする.
        if (_sNo.Length == 0) {
          // With empty _dNo, each subfolder's own name becomes the number, and "00000000" is
          // skipped. An 8-character _sNo with an empty _dNo reaches no block and archives nothing.
          string[] kenshinFolders = Directory.GetDirectories(_workingFolder);
          foreach (string fo in kenshinFolders) {
            string kenshinNo = System.IO.Path.GetFileName(fo);
            if (kenshinNo.Length == 10 && kenshinNo != defFolder) { 
              string[] hokens = Directory.GetDirectories(fo);
              foreach (string foHoken in hokens) {
                string hokenNo = System.IO.Path.GetFileName(foHoken);
                  if (hokenNo.Length == 8) {
                  string dNo = hokenNo;
                  if (dNo.Length == 8 && dNo != "00000000") {
                    string sNo = kenshinNo;
                    int ac = ArchiveEachFolder(foHoken,
                          outputFolder + "\\" + _hokenshaPrefix + hokenNo, sNo, dNo);
                    if (ac > 0) {
                      archivedHokenshaCount++;
                      archivedKojinCount += ac;
                    }
                  }
                }
              } // 保険制度番号ループ
            }  // 健保制度フォルダ名チェック
          }  // 健診機関フォルダループ
        } else if (_sNo.Length == 10) { 
          // 健診機関が指定されている場合は、個人テストを含めない
          if (Directory.Exists(_workingFolder + "\\" + _sNo)) {
            // 健診機関番号を指定した保険者データ抽出
            string fo = _workingFolder + "\\" + _sNo;
            string kenshinNo = System.IO.Path.GetFileName(fo);
            if (kenshinNo.Length == 10) {
              string[] hokens = Directory.GetDirectories(fo);
              foreach (string hokenFolderPath in hokens) {
                string hokenNo = System.IO.Path.GetFileName(hokenFolderPath);
                if (hokenNo.Length == 8) {
                  string sNo = kenshinNo;
                  string dNo = hokenNo;
                  if (dNo.Length == 8 && dNo != "00000000") {
                    int ac = ArchiveEachFolder(hokenFolderPath,
                      outputFolder + "\\" + _hokenshaPrefix + hokenNo, sNo, dNo);
                    if (ac > 0) {
                      archivedHokenshaCount++;
                      archivedKojinCount += ac;
                    }
                  }
                }
              }
            }
          }
        }
      }
      // The number of working subfolders archived, 0 when no block matched, or -5 from the earlier
      // date check.
      return archivedHokenshaCount;
    }

    /**
     * 日付フォーマットの確認
     */
    private bool DateFormatCheck(string s) {
      // Requires exactly eight digits in yyyyMMdd order that form a real calendar day, so
      // separators, seven digits, month 13 or day 32 all fail.
      System.DateTime d;
      return System.DateTime.TryParseExact(s,
                    "yyyyMMdd",
                    System.Globalization.DateTimeFormatInfo.InvariantInfo,
                    System.Globalization.DateTimeStyles.None,
                    out d);
    }

    private int ArchiveEachFolder(string folderPath,
                                 // e.g. Hokensha-99999999
                                 string outputFolder, 
                                 string ssNo, 
                                 string ddNo) {

      // outputFolder が Hokensha-設定で、そのもののときは、一つ 親のフォルダ名にしておく
      if (System.IO.Path.GetFileName(outputFolder) == _hokenshaPrefix + "00000000") {
        outputFolder = System.IO.Path.GetDirectoryName(outputFolder);
      }


      // 一時展開用フォルダ
      String unzipFolder = outputFolder + "\\unzips";

      // 一時展開用フォルダの削除（この実行で初めて使うときだけ。-z のときは前の健診機関の出力が入っている）
      try {
        // HashSet.Add returns false for a path already seen, so each staging folder is deleted at
        // most once per FolderHandler instance. Later calls with the same output add their staged
        // folders beside the earlier ones. A failed delete is swallowed, and the old contents
        // stay.
        if (_clearedUnzipFolders.Add(unzipFolder) && System.IO.Directory.Exists(unzipFolder)) {
          System.IO.Directory.Delete(unzipFolder,true);
        }
      }catch(Exception) {
      }
      // MakeFolder never deletes. CreateDirectory also creates outputFolder itself, which the zip
      // stream below relies on.
      MakeFolder(unzipFolder);

      // 格納対象フォルダがなければ抜ける
      if (!System.IO.Directory.Exists(folderPath + "\\DATA")) {
        // Returns before any file work, but the staging folder has already been created and is
        // left in place.
        return -1;
      }

      if (!System.IO.Directory.Exists(unzipFolder)) {
          return -2;
      }

      // ssNoチェック
      if (ssNo.Length != 10 && ssNo.Length != 8) {
        return -3; // 健診機関番号(10桁)または個人番号(8桁)以外はエラー
      }

      // ddNoが"0"の場合は、決済データ用
      // 保険者番号は7桁または8桁
      if (ddNo != "0" && ddNo.Length != 7 && ddNo.Length != 8) {
        return -4;  // 保険者番号は7桁または8桁、または"0"を指定
      }

      // The replacement is stored in the field, so it persists into later calls; only the first
      // character is used below. A null value would throw here.
      if (_todaysTimes.Length == 0) {
        _todaysTimes = "0";
      }

      // The staged name is "\" + ssNo + "_" + [ddNo + "_" when ddNo has 7 or more characters] +
      // _rDate + first times character + "_" + _jKubun. For example, ssNo 1234567890, ddNo
      // 12345678, times "0" and kubun "1" give \1234567890_12345678_<rDate>0_1, while ddNo "0"
      // gives \1234567890_<rDate>0_1.
      System.Text.StringBuilder sb = new System.Text.StringBuilder("\\");
      sb.Append(ssNo);
      sb.Append("_");

      if (ddNo.Length >= 7) {
        // ddNo が1000387などに対応
        sb.Append(ddNo);
        sb.Append("_");
      }
      sb.Append(_rDate);
      sb.Append(_todaysTimes[0]);
      sb.Append("_");

      sb.Append(_jKubun);

      // DATA and CLAIMS are created before any file is read, so the zip step can list CLAIMS even
      // when no claim file exists.
      MakeFolder(unzipFolder + sb.ToString());
      MakeFolder(unzipFolder + sb.ToString() + "\\DATA");
      MakeFolder(unzipFolder + sb.ToString() + "\\CLAIMS");
      // 保険者ごとのフォルダの作成終了

      int xmlFileCount = 0;
      int claimFileCount = 0;
      string fileName = "";
      string zenFileName;
      string newFileName;
      string cFile = "";
      int seq = 1;
      MakeIXDoc ix;
      GenSumXML gs;

      // Each name must have at least 21 characters, or Substring(20, 1) throws. That happens
      // outside the try block below, so the exception leaves CreateArchiveFolder.
      foreach (string pathname in System.IO.Directory.GetFiles(folderPath + "\\DATA", "h*.xml")) {
        zenFileName = System.IO.Path.GetFileName(pathname);

        // 受診者毎のXMLファイルの写し
        // 受診者データ毎に出力する

        // _jKubun が合致しているものが対象
        if (zenFileName.Substring(20 , 1) == _jKubun) {
          // 受診者のXMLファイルをコピーしていく
          if (_forceDate) {
            // 前文字
            newFileName = zenFileName.Substring(0, 11)
                       + _rDate
                       + zenFileName.Substring(19);
          } else {
            // With _forceDate, characters 11 to 18 of the name are replaced by _rDate and the rest
            // is kept. Without it, the original name is used unchanged.
            newFileName = zenFileName;
          }

          // ファイル名を下記のように変更する
          // ファイル名内で1回あたりシーケンスを1づつ増加させていく
          //  h-<健診機関No><保険者番号>-<診療年月日><送付回数><区分>000001.xml
          //  h-<健診機関No><保険者番号>-<診療年月日><送付回数><区分>000002.xml
          //  h-<健診機関No><保険者番号>-<診療年月日><送付回数><区分>000003.xml
         string fnStr = newFileName.Substring(0, 19)   // 19桁までを指定
           + _todaysTimes[0]
           + newFileName.Substring(20, 1)
           + seq.ToString("000000");

          // fnStr keeps characters 0 to 18, puts the first times character at position 19, keeps
          // the kubun character at 20, and appends a six-digit sequence. Anything after position
          // 20 is dropped, e.g. seq 12 becomes "000012". seq starts at 1 on every call and counts
          // only matching files.
          fileName = unzipFolder
            + sb.ToString()
            + "\\DATA\\"
            + fnStr
            + ".xml";

          // File.Copy and File.Move both fail when the target already exists; there is no
          // overwrite.
          if (moveFlag) {
            System.IO.File.Move(pathname, fileName );
          } else {
            System.IO.File.Copy(pathname, fileName );
          }
          xmlFileCount++;

          // 同じデータでc*.xmlがあれば、
          // 同じフォルダに格納する
           cFile = folderPath + "\\CLAIMS\\c" + zenFileName.Substring(1);
          if (System.IO.File.Exists(cFile)) {
            if (moveFlag) {
              System.IO.File.Move(cFile , 
                unzipFolder + sb.ToString() + "\\CLAIMS\\c" 
                + System.IO.Path.GetFileName(fileName).Substring(1));
            } else {
              System.IO.File.Copy(cFile,
                unzipFolder + sb.ToString() + "\\CLAIMS\\c" 
                + System.IO.Path.GetFileName(fileName).Substring(1));
            }
            // Claim files count separately; the index generator receives the sum of both counts,
            // while the method returns only xmlFileCount.
            claimFileCount++;
          }
          seq++;
        }
      }
      // 付属文書作成
      try {
        // Every exception from here through the zip step is caught below and turns the whole
        // result into -6, even though the staged files have already been copied or moved.
        ix = new MakeIXDoc(_systemFolder);
        ix.generate(unzipFolder + sb.ToString() + "\\ix08_V08.xml",
                    _interActionType,
                    _rDate,
                    ssNo,
                    ddNo,
                    _jKubun,
                    xmlFileCount + claimFileCount);

        // The summary is generated only if the source subfolder has a CLAIMS folder. It then reads
        // the staged CLAIMS folder, which always exists.
        if (System.IO.Directory.Exists(folderPath + "\\CLAIMS")) {
          gs = new GenSumXML(_systemFolder);
          gs.generate(unzipFolder + sb.ToString() + "\\su08_V08.xml",
                      unzipFolder + sb.ToString() + "\\CLAIMS",
                      _jKubun);
        }

        // 必要ならXSDフォルダを同時に作成する。
        if (_outSchema) {
          // XSDフォルダ（サブフォルダ含む）を
          // それぞれ作成して、ファイルを転送する。
          MakeFolder(unzipFolder
            + sb.ToString()
            + "\\XSD" );

          MakeFolder(unzipFolder
            + sb.ToString()
            + "\\XSD\\coreschemas" );

          // .\XSD\xmlns.xsd
          foreach (string pathname in System.IO.Directory.GetFiles(_systemFolder + "\\XSD", "*.xsd")) {
            // Copies every *.xsd from the system XSD folder and its coreschemas subfolder. If
            // either source folder is missing, GetFiles throws, and the result becomes -6.
            System.IO.File.Copy(pathname,
              unzipFolder
              + sb.ToString()
              + "\\XSD\\"
              + System.IO.Path.GetFileName(pathname));
          } 
          // .\XSD\coreschemas\xmldsig-core-schema.xsd
          foreach (string pathname in System.IO.Directory.GetFiles(_systemFolder + "\\XSD\\coreschemas", "*.xsd")) {
            System.IO.File.Copy(pathname,
              unzipFolder
              + sb.ToString()
              + "\\XSD\\coreschemas\\"
              + System.IO.Path.GetFileName(pathname)
              );
          }
        }


        // The archive is written to outputFolder + staged name + ".zip", beside the unzips folder.
        // Every entry path starts with the staged folder name, so extracting recreates that one
        // top folder.
        if (_zipOn) {
          // 圧縮ファイルを作る
          java.io.FileOutputStream dest = new java.io.FileOutputStream(outputFolder + sb.ToString() + ".zip");
          java.util.zip.ZipOutputStream zos = new java.util.zip.ZipOutputStream(dest);
        
          // バッファの作成
          // バッファのサイズは1024に設定している
          const int BUFFER_SIZE = 1024;   

          // sbフォルダ以下のファイルを圧縮する
          foreach (string pathname in System.IO.Directory.GetFiles(unzipFolder + sb.ToString())) {
            // 圧縮ファイル内のパスを制御し、フォルダごと圧縮する
            String zName = System.IO.Path.GetFileName(unzipFolder + sb.ToString()) + "/" + System.IO.Path.GetFileName(pathname);
            // Each ZipEntry is compressed with DEFLATED. Entry names use "/" whatever the local
            // path separator is.
            java.util.zip.ZipEntry zipEntry = new java.util.zip.ZipEntry(zName);
            zipEntry.setMethod(java.util.zip.ZipEntry.DEFLATED);
            zos.putNextEntry(zipEntry); 
            // 圧縮対象のファイルを読み込む
            java.io.FileInputStream fis = new java.io.FileInputStream(pathname);
            // The Java stream API works on signed bytes, so the buffer is sbyte[]. read returns -1
            // at end of file, which ends the loop.
            sbyte[] buffer = new sbyte[BUFFER_SIZE];     
            int length;
            while((length = fis.read(buffer, 0, buffer.Length)) > 0) {
              zos.write(buffer, 0, length);
            }
            // The entry is closed before the next putNextEntry. The input stream is closed per
            // file so none stays open across entries.
            zos.closeEntry();
            fis.close();
          }

          // DATAフォルダ(sb+"\\DATA")以下のファイルを圧縮する
          foreach (string pathname in System.IO.Directory.GetFiles(unzipFolder + sb.ToString() + "\\DATA")) {
            // 圧縮ファイル内のパスを制御し、フォルダごと圧縮する
            String zName = System.IO.Path.GetFileName(unzipFolder + sb.ToString()) 
                               + "/DATA/"
                               + System.IO.Path.GetFileName(pathname);
            java.util.zip.ZipEntry zipEntry = new java.util.zip.ZipEntry(zName);
            zipEntry.setMethod(java.util.zip.ZipEntry.DEFLATED);
            zos.putNextEntry(zipEntry); 
            // 圧縮対象のファイルを読み込む
            java.io.FileInputStream fis = new java.io.FileInputStream(pathname);
            sbyte[] buffer = new sbyte[BUFFER_SIZE];     
            int length;
            while((length = fis.read(buffer, 0, buffer.Length)) > 0) {
              zos.write(buffer, 0, length);
            }
            zos.closeEntry();
            fis.close();
          }

          // CLAIMS フォルダ(sb+"\\CLAIMS")以下のファイルを圧縮する
          foreach (string pathname in System.IO.Directory.GetFiles(unzipFolder + sb.ToString() + "\\CLAIMS")) {
            // 圧縮ファイル内のパスを制御し、フォルダごと圧縮する
            String zName = System.IO.Path.GetFileName(unzipFolder + sb.ToString()) 
                               + "/CLAIMS/"
                               + System.IO.Path.GetFileName(pathname);
            java.util.zip.ZipEntry zipEntry = new java.util.zip.ZipEntry(zName);
            zipEntry.setMethod(java.util.zip.ZipEntry.DEFLATED);
            zos.putNextEntry(zipEntry); 
            // 圧縮対象のファイルを読み込む
            java.io.FileInputStream fis = new java.io.FileInputStream(pathname);
            sbyte[] buffer = new sbyte[BUFFER_SIZE];     
            int length;
            while((length = fis.read(buffer, 0, buffer.Length)) > 0) {
              zos.write(buffer, 0, length);
            }
            zos.closeEntry();
            fis.close();
          }

          // XSD フォルダ(sb+"\\XSD")以下のファイルを圧縮する
          if (System.IO.Directory.Exists(unzipFolder + sb.ToString() + "\\XSD")) {
            foreach (string pathname in System.IO.Directory.GetFiles(unzipFolder + sb.ToString() + "\\XSD")) {
              // 圧縮ファイル内のパスを制御し、フォルダごと圧縮する
              String zName = System.IO.Path.GetFileName(unzipFolder + sb.ToString()) 
                                 + "/XSD/"
                                 + System.IO.Path.GetFileName(pathname);
              java.util.zip.ZipEntry zipEntry = new java.util.zip.ZipEntry(zName);
              zipEntry.setMethod(java.util.zip.ZipEntry.DEFLATED);
              zos.putNextEntry(zipEntry); 
              // 圧縮対象のファイルを読み込む
              java.io.FileInputStream fis = new java.io.FileInputStream(pathname);
              sbyte[] buffer = new sbyte[BUFFER_SIZE];     
              int length;
              while((length = fis.read(buffer, 0, buffer.Length)) > 0) {
                zos.write(buffer, 0, length);
              }
              zos.closeEntry();
              fis.close();
            }
          }
          // XSD フォルダの下のcoreschemasフォルダ(sb+"\\XSD\\coreschemas")以下のファイルを圧縮する
          if (System.IO.Directory.Exists(unzipFolder + sb.ToString() + "\\XSD\\coreschemas")) {
            foreach (string pathname in System.IO.Directory.GetFiles(unzipFolder + sb.ToString() + "\\XSD\\coreschemas")) {
              // 圧縮ファイル内のパスを制御し、フォルダごと圧縮する
              String zName = System.IO.Path.GetFileName(unzipFolder + sb.ToString()) 
                                 + "/XSD/coreschemas/"
                                 + System.IO.Path.GetFileName(pathname);
              java.util.zip.ZipEntry zipEntry = new java.util.zip.ZipEntry(zName);
              zipEntry.setMethod(java.util.zip.ZipEntry.DEFLATED);
              zos.putNextEntry(zipEntry); 
              // 圧縮対象のファイルを読み込む
              java.io.FileInputStream fis = new java.io.FileInputStream(pathname);
              sbyte[] buffer = new sbyte[BUFFER_SIZE];     
              int length;
              while((length = fis.read(buffer, 0, buffer.Length)) > 0) {
                zos.write(buffer, 0, length);
              }
              zos.closeEntry();
              fis.close();
            }
          }

          // ファイルを閉じて終了処理
          zos.close();
          dest.flush();
          dest.close();
          dest = null;
        }
        Console.WriteLine(outputFolder + sb.ToString() + "をアーカイブしました.");
        // The whole unzips folder is removed, including staged folders from earlier calls that
        // were already zipped. Because _clearedUnzipFolders still holds the path, the next call
        // just recreates it with MakeFolder.
        if (_zipOn) {
          // ZIP作成後は一時展開用フォルダを削除する
          if (System.IO.Directory.Exists(unzipFolder)) {
            try {
              System.IO.Directory.Delete(unzipFolder,true);
            }catch(Exception) {
            }
          }
        }
      } catch (Exception e) {
        // 付属文書、スキーマ、ZIP のどれかが作れなかったアーカイブは数えない
        Console.WriteLine("エラー：" + outputFolder + sb.ToString() + "をアーカイブできなかった。" + e.Message);
        // Moved source files are not restored; they stay in the staging folder.
        return -6;
      }
      // Returns the number of health XML files archived, or a negative code: -1 no DATA source, -2
      // temp folder missing, -3 bad ssNo length, -4 bad ddNo, -6 index, schema or zip not written.
      return xmlFileCount;
    }

    // フォルダ管理
    /**
     * 健診機関管理
     * hcDataPath 健診データパス
     * ccDataPath 決済データパス　または ""
     * targetKenshinNo 保険者データ指定フォルダ名 健診機関番号 または ""
     * targetHokenNo  保険者番号
     */
    public int FolderMng(string hcDataPath, string ccDataPath, string targetKenshinNo, string targetHokenNo) {
      // If KcFolderMng fails, its -1 is returned and no split is made. Otherwise, InsFolderMng
      // results are added as they come, so f sums the new DATA folders created in both stages.
      int f;
      // 健診機関ごとの保険者データ作業データをフォルダに格納
      if ((f = KcFolderMng(hcDataPath,ccDataPath, targetKenshinNo)) >= 0) {

        // 作業データのフォルダに格納され、健診機関のデータは保険者ごと
        // にフォルダに格納されているので、フォルダ単位で保険者ごとにデータを格納していく。

        // 作業データのフォルダの一覧
        string[] hkFolders = Directory.GetDirectories(_workingFolder);
        // Every top-level folder is visited, defFolder and folders left over from appending
        // included.
        foreach (string hk  in hkFolders) {
          // 保険者データのフォルダの格納
          f += InsFolderMng(hcDataPath, ccDataPath, hk, targetHokenNo);
        }
      }
      return f;
    }

    /**
     * 保険者フォルダ管理処理
     */
    public int InsFolderMng(string hcDataPath, string ccDataPath, string subWorkPath, string hcNo) {

      // 健診データのディレクトリ存在確認
      if (!System.IO.Directory.Exists(hcDataPath)) {
        Console.WriteLine("エラー：健診データディレクトリ " + hcDataPath + "が存在しなかった。");
        return -1;
      }

      // 決済データのディレクトリ存在確認
      if (System.IO.Path.GetFileName(ccDataPath).Length > 0 &&
          !System.IO.Directory.Exists(ccDataPath) ) {
        Console.WriteLine("エラー：決済データディレクトリ " + ccDataPath + "が指定されているのに存在しなかった。");
        return -1;
      }
      //決済ファイル優先モードが指定されているときは、 決済データディレクトリはブランクだめ
      if ( _ccPrimary && System.IO.Path.GetFileName(ccDataPath).Length == 0) {
        Console.WriteLine("エラー：決済ファイル優先モードy" + 
                          "オプションが指定されているのに、" +
                          "決済データディレクトリがu2オプションで指定されていない。");
        return -1;
      }

      // 保険者＋個人フォルダ 
      // <作業データフォルダ>/<健診機関番号>/<保険者番号>/DATA
      // <作業データフォルダ>/<健診機関番号>/<保険者番号>/CLAIMS

      // 本人確認情報利用フォルダ
      // <作業データフォルダ>/0000000000/00000000/DATA
      // <作業データフォルダ>/0000000000/00000000/CLAIMS

      // 決済データフォルダ
      // 作業データフォルダ>/<健診機関番号>/00000000/CLAIMS

      bool isCc;

      // 処理条件の設定

      // 保険者ごとのフォルダへ健診データの移動処理準備

      if (System.IO.Path.GetFileName(ccDataPath).Length == 0) {
        // 決済データフォルダがブランクのときは、決済フォルダ作成しない
        isCc = false;
      } else {
        // isCc only records whether a claim path was given. The claim files themselves are read
        // from subWorkPath\CLAIMS, which KcFolderMng filled, not from ccDataPath.
        isCc = true;
      }

      // hcNo が指定されない場合は、すべての保険者を対象にする。
      if (hcNo.Length == 0) {
        // Each health file's 8-character number comes from GetHokenNo. A recursive call is made
        // only if that file is not yet in <number>\DATA, and one call copies every file of that
        // number, so later files with the same number are skipped. The first negative result
        // aborts with -1.
        int retSum = 0;
        int ret = 0;


        // 保険者データのフォルダの一覧
        string[] hFiles = Directory.GetFiles(subWorkPath + "\\DATA", "h*.xml");
        foreach (string h  in hFiles) {
          // 保険者データフォルダに入ってなければ、すこれに入れる。
          hcNo = GetHokenNo(h);
          if (!System.IO.File.Exists(subWorkPath + "\\" + hcNo + "\\DATA\\" + System.IO.Path.GetFileName(h))) {
            if ((ret = InsFolderMng(hcDataPath,ccDataPath, subWorkPath, hcNo)) 
                  < 0) {return -1;}
            retSum += ret;
          }
        }
        return retSum;
      }


      // 保険者番号が指定された
      if (hcNo.Length == 8) {
        int ret = 0;
        int itemCount = 0;


        // The pattern matches names whose last characters before ".xml" are hcNo. This pass only
        // counts, so that no folder is made for a number with no files.
        foreach (string pathname in System.IO.Directory.GetFiles(subWorkPath + "\\DATA", "*" + hcNo + ".xml")) {
          itemCount++;
        }
        if (itemCount > 0 ) {
          // ret is 1 only when the DATA folder is newly created, so the caller's sum counts
          // folders, not files.
          if (MakeFolder(subWorkPath + "\\" + hcNo + "\\DATA")) {
            ret++;
          }
          // 作業データフォルダの下の健診制度番号DATAにあるxmlファイルを対象とする。
          // 作業データフォルダに移動、コピーする。
          // フォルダの作成と、cファイルも実施
          foreach (string pathname in System.IO.Directory.GetFiles(subWorkPath + "\\DATA", "*" + hcNo + ".xml")) {
            // 保険者ごとの作業データフォルダの決済データフォルダの作成は
            // 決済ファイルが存在するときだけ
            string fileName = subWorkPath + "\\" + hcNo + "\\DATA\\" + System.IO.Path.GetFileName(pathname);
            // The health file is always copied and, with moveFlag, the source is deleted
            // afterwards, which amounts to a move. The claim file is moved or copied directly.
            System.IO.File.Copy(pathname, fileName);
            // 決済データフォルダが指定されているとき
            if (isCc) {
              MakeFolder(subWorkPath + "\\" + hcNo + "\\CLAIMS");

              // CLAIMSフォルダ以下のc*.xmlの移動またはコピー
              string cFile = subWorkPath + "\\CLAIMS\\c" + System.IO.Path.GetFileName(pathname).Substring(1);
              if (System.IO.File.Exists(cFile)) {
                if (moveFlag) {
                  System.IO.File.Move(cFile, subWorkPath + "\\" + hcNo + "\\CLAIMS\\" + System.IO.Path.GetFileName(cFile));
                } else {
                  System.IO.File.Copy(cFile, subWorkPath + "\\" + hcNo + "\\CLAIMS\\" + System.IO.Path.GetFileName(cFile));
                }
              } else if (_ccPrimary) {
                // 決済ファイルが作業フォルダに格納されていないとき、かつCCファイル優先のときは、
                // 対応する健診ファイルは削除する。
                System.IO.File.Delete(fileName);
              }
            }
            // This delete comes after the claim handling, because the claim name is derived from
            // pathname's file name.
            if (moveFlag) {
              System.IO.File.Delete(pathname);
            }
          }
        }
        return ret;
      }

      // 0のときは決済用のディレクトリ名にする。
      if (hcNo == "0") {
        // "0" sends every h*.xml of the folder, whatever number it carries, into the 00000000
        // subfolder.
        int ret = 0;
        if (MakeFolder(subWorkPath + "\\00000000\\DATA")) {
          ret++;
        }
        // 作業データフォルダの下の健診制度番号DATAにあるxmlファイルを対象とする。
        // 作業データフォルダに移動、コピーする。
        // フォルダの作成と、cファイルも実施
        foreach (string pathname in System.IO.Directory.GetFiles(subWorkPath + "\\DATA", "h*.xml")) {
          // 保険者ごとの作業データフォルダの決済データフォルダの作成は
          // 決済ファイルが存在するときだけ
          string fileName = subWorkPath + "\\00000000\\DATA\\" + System.IO.Path.GetFileName(pathname);
          System.IO.File.Copy(pathname, fileName);

          // 決済データフォルダが指定されているとき
          if (isCc) {
            MakeFolder(subWorkPath + "\\00000000\\CLAIMS");

            // CLAIMSフォルダ以下のc*.xmlの移動またはコピー
            string cFile = subWorkPath + "\\CLAIMS\\c" + System.IO.Path.GetFileName(pathname).Substring(1);
            if (System.IO.File.Exists(cFile)) {
              if (moveFlag) {
                System.IO.File.Move(cFile, subWorkPath + "\\00000000\\CLAIMS\\" + System.IO.Path.GetFileName(cFile));
              } else {
                System.IO.File.Copy(cFile, subWorkPath + "\\00000000\\CLAIMS\\" + System.IO.Path.GetFileName(cFile));
              }
            } else if (_ccPrimary) {
              // 決済ファイルが作業フォルダに格納されていないとき、かつCCファイル優先のときは、
              // 対応する健診ファイルは削除する。
              System.IO.File.Delete(fileName);
            }
          }
          if (moveFlag) {
            System.IO.File.Delete(pathname);
          }
        }
        return ret;
      }
      // Any hcNo other than empty, 8 characters or "0" does nothing and counts as 0.
      return 0;
    }

    /**
     * 健診機関管理フォルダの作成
     * 健診機関番号.DATA
     * 健診機関番号.CLAIMS
     */
    public int KcFolderMng(string hcDataPath, string ccDataPath, string hcNo) {

      // 健診データのディレクトリ存在確認
      if (!System.IO.Directory.Exists(hcDataPath)) {
        // Same checks as InsFolderMng. Here the claim files are read directly from ccDataPath.
        Console.WriteLine("エラー：健診データディレクトリ " + hcDataPath + "が存在しなかった。");
        return -1;
      }

      // 決済データのディレクトリ存在確認
      if (System.IO.Path.GetFileName(ccDataPath).Length > 0 &&
          !System.IO.Directory.Exists(ccDataPath) ) {
        Console.WriteLine("エラー：決済データディレクトリ " + ccDataPath + "が指定されているのに存在しなかった。");
        return -1;
      }
      //決済ファイル優先モードが指定されているときは、 決済データディレクトリはブランクだめ
      if ( _ccPrimary && System.IO.Path.GetFileName(ccDataPath).Length == 0) {
        Console.WriteLine("エラー：決済ファイル優先モードyオプションが指定されているのに、決済データディレクトリがu2オプションで指定されていない。");
        return -1;
      }


      // 健診機関番号のフォルダの作成
      // hcNo 10桁健診機関番号DATA, 
      // hcNo 10桁健診機関番号CLAIMS

      // 決済データフォルダ
      // 作業データフォルダ>/<健診機関番号>/00000000/CLAIMS
      // 本人確認情報利用フォルダ
      // <作業データフォルダ>/0000000000/00000000/DATA
      // <作業データフォルダ>/0000000000/00000000/CLAIMS

      // 健診機関フォルダの作成
      // 処理条件の設定
      // フォルダ作成モード
      // hcNo が空 健診データと決済ファイルのすべて
      if (hcNo.Length == 0) {
        // Each valid source name supplies its number from characters 1 to 10, e.g. h1234567890...
        // gives 1234567890. The DATA existence check below means one recursive call per number. A
        // negative result aborts with -1, and files already staged stay.
        int retSum = 0;
        int ret = 0;

        // 健診データの移動と同時に、決済フォルダの作成
        // 決済ファイルの移動を行います。
        // 健診機関ごとの保険者用のデータの移動

        // 健診データ格納フォルダ下のh*.xmlの一覧
        foreach (string pathname in System.IO.Directory.GetFiles(hcDataPath, "h*.xml")) {
          // Eleven characters are the minimum for Substring(1, 10). Shorter names are reported and
          // skipped without failing the pass.
          if (System.IO.Path.GetFileName(pathname).Length >= 10 + 1) {
            // 健診機関フォルダがまだなければ、すこれに入れる。
            // (-y で決済ファイルのない健診ファイルが削除されていても、同じ健診機関を二度コピーしない)
            hcNo = System.IO.Path.GetFileName(pathname).Substring(1, 10 );
            if (!System.IO.Directory.Exists(_workingFolder + "\\" + hcNo + "\\DATA")) {
              if ((ret = KcFolderMng(hcDataPath,ccDataPath, hcNo)) 
                    < 0) {return -1;}
              retSum += ret;
            }
          } else {
            Console.WriteLine("エラー：健診機関番号が正しくないファイルが存在した。" + pathname);
          }
        }
        return retSum;
      }

      // 健診機関番号が 健診なら健診、決済なら決済で指定された
      if (hcNo.Length == 10) {
        int ret = 0;
        if (MakeFolder(_workingFolder + "\\" + hcNo + "\\DATA")) {
          ret++;
        }
        // 健診機関番号で指定された健診制度番号DATAにあるxmlファイルを対象とする。
        // 作業データフォルダに移動、コピーする。
        // フォルダの作成と、cファイルも実施
        foreach (string pathname in System.IO.Directory.GetFiles(hcDataPath, "h" + hcNo + "*.xml")) {
          // 保険者ごとの作業データフォルダの決済データフォルダの作成は
          // 決済ファイルが存在するときだけ
          string fileName = _workingFolder + "\\" + hcNo + "\\DATA\\" + System.IO.Path.GetFileName(pathname);
          // The source is selected by the pattern "h" + hcNo + "*.xml". The claim is expected at
          // ccDataPath\c plus the name after its leading "h". Unlike InsFolderMng, CLAIMS is
          // created whenever a claim path is given, even if no claim file matches.
          System.IO.File.Copy(pathname, fileName);
          if (System.IO.Path.GetFileName(ccDataPath).Length > 0) {
            // 決済データフォルダが指定されているとき
            MakeFolder(_workingFolder + "\\" + hcNo + "\\CLAIMS");

            // CLAIMSフォルダ以下のc*.xmlの移動またはコピー
            string cFile = ccDataPath + "\\c" + System.IO.Path.GetFileName(pathname).Substring(1);
            if (System.IO.File.Exists(cFile)) {
              if (moveFlag) {
                System.IO.File.Move(cFile, _workingFolder + "\\" + hcNo + "\\CLAIMS\\" + System.IO.Path.GetFileName(cFile));
              } else {
                System.IO.File.Copy(cFile, _workingFolder + "\\" + hcNo + "\\CLAIMS\\" + System.IO.Path.GetFileName(cFile));
              }
            } else if (_ccPrimary) {
              // 決済ファイルが作業フォルダに格納されていないとき、かつCCファイル優先のときは、
              // 対応する健診ファイルは削除する。
              System.IO.File.Delete(fileName);
            }
          }
          if (moveFlag) {
            System.IO.File.Delete(pathname);
          }
        }
        return ret;
      }

      // 0のときは決済用のディレクトリ名にする。
      if (hcNo == "0") {
        int ret = 0;
        // "0" gathers every h*.xml, whatever its number, into defFolder, the folder
        // CreateArchiveFolder reads for an 8-character _sNo.
        if (MakeFolder(_workingFolder + "\\" + defFolder + "\\DATA")) {
          ret++;
        }
        // 健診機関番号で指定された健診制度番号DATAにあるxmlファイルを対象とする。
        // 作業データフォルダに移動、コピーする。
        // フォルダの作成と、cファイルも実施
        foreach (string pathname in System.IO.Directory.GetFiles(hcDataPath, "h*.xml")) {
          // 保険者ごとの作業データフォルダの決済データフォルダの作成は
          // 決済ファイルが存在するときだけ
          string fileName = _workingFolder + "\\" + defFolder + "\\DATA\\" + System.IO.Path.GetFileName(pathname);
          System.IO.File.Copy(pathname, fileName);
          if (System.IO.Path.GetFileName(ccDataPath).Length > 0) {
            // 決済データフォルダが指定されているとき
            MakeFolder(_workingFolder + "\\" + defFolder + "\\CLAIMS");

            // CLAIMSフォルダ以下のc*.xmlの移動またはコピー
            string cFile = ccDataPath + "\\c" + System.IO.Path.GetFileName(pathname).Substring(1);
            if (System.IO.File.Exists(cFile)) {
              if (moveFlag) {
                System.IO.File.Move(cFile, _workingFolder + "\\" + defFolder + "\\CLAIMS\\" + System.IO.Path.GetFileName(cFile));
              } else {
                System.IO.File.Copy(cFile, _workingFolder + "\\" + defFolder + "\\CLAIMS\\" + System.IO.Path.GetFileName(cFile));
              }
            } else if (_ccPrimary) {
              // 決済ファイルが作業フォルダに格納されていないとき、かつCCファイル優先のときは、
              // 対応する健診ファイルは削除する。
              System.IO.File.Delete(fileName);
            }
          }
          if (moveFlag) {
            System.IO.File.Delete(pathname);
          }
        }
        return ret;
      }
      // Any other hcNo length creates nothing and returns 0.
      return 0;
    }

    /**
     * フォルダの作成
     * 作成できたときはtrue, できなかったときも含めてfalse
     */
    public bool MakeFolder(string path,  bool appendFiles ){
      // Returns true only when the folder is newly created. If it exists and appendFiles is false,
      // it is deleted with its contents and recreated, yet false is still returned.
      if (!System.IO.Directory.Exists(path)) {
        System.IO.Directory.CreateDirectory(path);
        return true;
      } else if (appendFiles) {
        return false;
      } else {
        // appendFiles がfalseで当該サブフォルダがあるときは削除してから作成する
        System.IO.Directory.Delete(path,true);
        System.IO.Directory.CreateDirectory(path);
        return false;
      }
    }

    /**
     * フォルダの作成
     * 作成できたときはtrue, できなかったときも含めてfalse
     */
    public bool MakeFolder(string path){
      // Never deletes. CreateDirectory also makes any missing parent folders, so one call can
      // build a nested path such as <working>\<number>\DATA.
      if (!System.IO.Directory.Exists(path)) {
        System.IO.Directory.CreateDirectory(path);
        return true;
      } else {
        return false;
      }
    }

    /// <summary>
    /// Returns the 8 characters after the second underscore, e.g. "a_b_12345678.xml" gives ss 1, dd
    /// 3 and "12345678". It returns "" when the first underscore is at position 0, when there is no
    /// second underscore, or when fewer than 8 characters follow it.
    /// </summary>
    private string GetHokenNo(string filenamepath) {
      string zenFilename= System.IO.Path.GetFileName(filenamepath);
      int ss = zenFilename.IndexOf("_");

      int dd = -1;
      if (ss > 0) {
        // If the first underscore is the last character, there is nothing to search after it, and
        // dd stays -1.
        if (zenFilename.Length > ss + 1) {
          dd = zenFilename.IndexOf("_", ss + 1);
        } else {
          dd = -1;
        }
      }
      if (dd > 0) {
        // Length > dd + 8 means indices dd+1 through dd+8 exist, which Substring(dd + 1, 8) needs.
        if (zenFilename.Length > dd + 8 ) {
          return zenFilename.Substring(dd+1, 8);
        } else {
          return "";
        }
      } else {
        return "";
      }
    }
  }
}
