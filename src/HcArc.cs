/*
 * Checks the command-line options, works out the schema, input, settlement, output and work
 * directories, and then has one FolderHandler sort the input files and build archives. Options are
 * read in a single pass over args, and each one it knows either sets a local or throws an
 * Exception with a Japanese message. Every such throw ends in the one catch, which reports it on
 * the console or in a message box depending on runmode. After parsing, empty paths fall back to
 * defaults, and the FolderHandler calls run in the order SetHokenshaPrefix, FolderMng,
 * SetParameter, CreateArchiveFolder. The count CreateArchiveFolder returns picks the final
 * message, and the finally block removes the work directory unless -a was given.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;        //MessageBoxで必要
using System.ComponentModel;       //ネットワークドライブ文字への接続で必要

namespace HcArc
{
    /// <summary>
    /// メインクラス
    /// </summary>
    class HcArc
    {
        /// <summary>
        /// Main returns void and catches every Exception itself, so errors show up only as printed
        /// or boxed messages, never as an unhandled crash.
        /// </summary>
        static void Main(string[] args)
        {
         
            // With no -e this name is joined to Application.StartupPath, the executable's folder,
            // not to the current directory as the other defaults are.
            string system_dir = "HcArcSystemFiles";         //スキーマのあるデフォルトディレクトリ
            string input_dir  = "HcArcUserKenshin";         //健診データのあるデフォルトディレクトリ
            // Because this default is empty, a run without -u2 resolves the settlement directory
            // to the current directory plus a trailing backslash.
            string kessai_dir = "";                         //決済データのあるデフォルトディレクトリ
            string output_dir = "HcArcUserOutput";          //アーカイブファイル出力のデフォルトディレクトリ
            // With no -w this name is placed under the resolved output directory, not under the
            // current directory.
            string work_dir   = "HcArcUserWork";            //作業用デフォルトディレクトリ

            string input_path = "";                         //-u1 で指定された健診データディレクトリ
            string kessai_path = "";                        //-u2 で指定された決済データディレクトリ
            string output_path = "";                        //-o で指定された出力ディレクトリ
            string work_path = "";                          //-w で指定された作業用ディレクトリ

            // Left null unless -p supplies a value, and only then is SetHokenshaPrefix called.
            string hokenshaPrefix = null;                   //保険者ディレクトリプレフィックス

            string KENSHINKIKAN_NUMBER = "";                //健診機関番号
            string HOKENJYA_NUMBER = "";                    //保険者番号
            string TEISHUTU_NUMBER = "";                    //提出先機関番号
            string TEISHUTSUMOTO_NUMBER = "";               //提出元機関番号
            string HOUKOKUBI =         "";                  //提出年月日
            string JIKKOU_KBN =         "1";                //実施区分コード
            string FILE_KOUKAN_SYUBETSU="";                 //ファイル交換様式コード
            // Kept as a one-character string, checked by -c, and passed as text to SetParameter.
            string RETRYKAISUU = "0";                      
            bool kessai_priority = false;                   //決済ファイル優先モード(-y)
   
            string mode_select =      "1";                  //出力モード　常に出力=1　　エラーのないファイルだけ出力=2　　ファイルを出力しない＝3
            bool force_date = false;                        //-T オプションが指定された場合　true

            bool arcflag =            true;                 //出力時に自動圧縮する(-z でオフ)
            bool schema_archive =     true;                 //スキーマファイルをアーカイブする(-x でオフ)
            bool delete_work =        true;                 //作業ディレクトリを削除する(-a でオフ)
            // -k replaces this value. Zero is accepted and only negative numbers are refused.
            int  ari_max =            1000;                
            // Decides whether every report, including the catch and the final result, goes to the
            // console (1) or to a MessageBox (2).
            int  runmode=             1;                    //実行モード（1 コンソールから起動　2　Windowsから）
            // Declared without a value. It is read only inside the -s branch right after being
            // assigned, which keeps C# definite assignment satisfied.
            string filename_periodnumber;                   //出力ファイル名の期間順-00xxxを作るときのスタートファイル通し番号
            // Stays empty when -e is absent, which sends system_dir to the startup-folder default
            // further down.
            string system_def_path = "";

            //カレントディレクトリがネットワークの時にはネットワークのユーザ名を使って
            //ネットワークパスにアクセスを行います（ネットワークドライブ管理の修正を行います）
            WNetUse nw = new WNetUse();
            // Checked for drive-letter form, for example "Z:\work", to find out whether the
            // current drive is mapped to a network share.
            string CurrentDirectory = System.IO.Directory.GetCurrentDirectory();
            string CurrentSharedPath = "";
            int i;

            //ネットワークドライブにマップされているかどうかを調べは調べ、マップされていれば、
            //有効なパスに直す。具体的には常にデフォルト　ユーザ、パスワードで転送を行う。
            if ((CurrentDirectory[0] >= 'A' && CurrentDirectory[0] <= 'Z') || (CurrentDirectory[0] >= 'a' && CurrentDirectory[0] <= 'z'))
            {
                 // For "Z:\work" the two characters "Z:" are passed to GetNetPathFromLocalDevice.
                 // A path without a colon in the second place skips the lookup and leaves
                 // CurrentSharedPath empty.
                 if( CurrentDirectory[1] == ':') {
                 CurrentSharedPath = nw.GetNetPathFromLocalDevice(CurrentDirectory.Substring(0,2));
               }
            }
            // Connect is tried only when the lookup returned a path starting with two backslashes
            // (UNC form). The Length test comes first so the index reads are not done on an empty
            // string.
            if (CurrentSharedPath.Length > 0 && CurrentSharedPath[0] == '\\' && CurrentSharedPath[1] == '\\') {
                int ret_sel = nw.Connect(CurrentSharedPath);
                // Win32Exception(int).Message turns the numeric result of Connect into the
                // system's text for that code. The line is printed whether or not the connect
                // worked, and the run goes on either way.
                string message = new System.ComponentModel.Win32Exception(ret_sel).Message;
                Console.WriteLine(CurrentSharedPath + "へデフォルトユーザ・パスワードで接続実施：" + message);
            }
            try
            {
                // Options can come in any order. A repeated option overwrites the earlier value,
                // so the last one wins. The value after an option is not skipped: it is tested as
                // args[i] on the next pass, which matches nothing because an accepted value never
                // starts with '-'.
                for (i = 0; i < args.Length; i++)
                { 
                    if (args[i] == "-i")
                    {
                        if (i + 1 < args.Length)
                        {
                            // A next token starting with '-' counts as a missing value. For -i
                            // this gives "0" rather than an error, so "-i -g 12345678" leaves
                            // KENSHINKIKAN_NUMBER as "0".
                            if (args[i + 1][0] != '-')
                            {
                                KENSHINKIKAN_NUMBER = args[i + 1];
                                // The length test and the pattern below give the same message.
                                // "12345abcde" passes the length test of 10 but fails ^[0-9]{10}$.
                                if (KENSHINKIKAN_NUMBER.Length != 10)
                                {
                                    throw (new Exception("-i 健診機関番号は10桁数字でなければなりません。"));
                                }
                                else
                                {
                                    Regex regexObj = new Regex(@"^[0-9]{10}$");
                                    if (!regexObj.IsMatch(KENSHINKIKAN_NUMBER))
                                    {
                                        throw (new Exception("-i 健診機関番号は10桁数字でなければなりません。"));
                                    }
                                }
                            }
                            else
                            {
                                // A -i at the very end of the arguments, or one followed by
                                // another option, falls back to "0" here and at the else below.
                                KENSHINKIKAN_NUMBER = "0";
                            }
                        }
                        else
                        {
                            KENSHINKIKAN_NUMBER = "0";
                        }
                    }
                    // Same handling as -i but for eight digits: "12345678" is accepted, "1234567"
                    // fails the length test, and a missing value becomes "0".
                    if (args[i] == "-g")
                    {
                        if (i + 1 < args.Length)
                        {
                            if (args[i + 1][0] != '-')
                            {
                                HOKENJYA_NUMBER = args[i + 1];
                                if (HOKENJYA_NUMBER.Length != 8)
                                {
                                    throw (new Exception("-g 保険者番号の8桁数字でなければなりません。"));
                                }
                                else
                                {
                                   Regex regexObj = new Regex(@"^[0-9]{8}$");
                                    if(!regexObj.IsMatch(HOKENJYA_NUMBER))
                                    {
                                       throw(new Exception("-g 保険者番号の8桁数字でなければなりません。"));
                                    }
                                }
                            }
                            else
                            {
                                HOKENJYA_NUMBER = "0";
                            }
                        }
                        else
                        {
                            HOKENJYA_NUMBER = "0";
                        }
                    }

                    // Unlike -i and -g, a missing value for -I throws. Lengths 8 and 10 are both
                    // allowed, so "1234567x" passes the length test and is then refused by both
                    // patterns.
                    if (args[i] == "-I")
                    {
                        if (i + 1 < args.Length)
                        {
                            if (args[i + 1][0] != '-')
                            {
                                TEISHUTSUMOTO_NUMBER = args[i + 1];
                                if (TEISHUTSUMOTO_NUMBER.Length != 10&&TEISHUTSUMOTO_NUMBER.Length != 8)
                                {
                                    throw (new Exception("-I 提出元機関番号は8桁か10桁数字でなければなりません。"));
                                }
                                else
                                {
                                    Regex regexObj8 = new Regex(@"^[0-9]{8}$");
                                    Regex regexObj10 = new Regex(@"^[0-9]{10}$");
                                    if (!regexObj8.IsMatch(TEISHUTSUMOTO_NUMBER)&& !regexObj10.IsMatch(TEISHUTSUMOTO_NUMBER))
                                    {
                                        throw (new Exception("-I　提出元機関番号は8桁か10桁数字でなければなりません。"));
                                    }
                                }
                            }
                            else
                            {
                                throw (new Exception("-I のあとに提出元機関番号がありません"));
                            }
                        }
                        else
                        {
                            throw (new Exception("-I のあとに提出元機関番号がありません"));
                        }
                    }

                    // Accepts seven or eight digits. A missing value becomes "0", which is the
                    // case the help text describes as giving -G with no parameter.
                    if (args[i] == "-G")
                    {
                        if (i + 1 < args.Length)
                        {
                            if (args[i + 1][0] != '-')
                            {
                                TEISHUTU_NUMBER = args[i + 1];
                                if (TEISHUTU_NUMBER.Length != 8&&TEISHUTU_NUMBER.Length!=7)
                                {
                                    throw (new Exception("-G 提出先機関番号は8桁か7桁数字、または提出先番号がない使い方ではパラネータ無しでなければなりません。"));
                                }
                                else
                                {
                                    Regex regexObj8 = new Regex(@"^[0-9]{8}$");
                                    Regex regexObj7 = new Regex(@"^[0-9]{7}$");
                                    if (!regexObj7.IsMatch(TEISHUTU_NUMBER)&&!regexObj8.IsMatch(TEISHUTU_NUMBER))
                                    {
                                        throw (new Exception("-G　提出先機関番号は7桁か8桁でなければなりません。"));
                                    }
                                }
                            }
                            else
                            {
                                TEISHUTU_NUMBER = "0";
                            }
                        }
                        else
                        {
                            TEISHUTU_NUMBER = "0";
                        }
                    }
                    // The value is compared as a string, so "01" or " 1" is refused even though it
                    // looks like 1.
                    if (args[i] == "-v")
                    {
                        if (i + 1 < args.Length)
                        {
                            if (args[i + 1][0] != '-')
                            {
                                mode_select = args[i + 1];
                                if (mode_select != "1" && mode_select != "2" && mode_select != "3")
                                {
                                    throw (new Exception("-v 出力モードは 1(常に出力＝初期値） 2（エラーのないファイルだけ出力） 3（一切出力しないでレポートだけ作成） のどれかです。与えらえたモードは不正です"));
                                }
                            }
                            else
                            {
                                throw (new Exception("-v のあとに値がありません"));
                            }
                        }
                        else
                        {
                            throw (new Exception("-v のあとに値がありません"));
                        }
                    }
                    // Existence is checked through nw.DirectoryExists at parse time, so a wrong
                    // -u1 path stops the run before any files are touched.
                    if (args[i] == "-u1")
                    {
                        if (i + 1 < args.Length)
                        {
                            if (args[i + 1][0] != '-')
                            {
                                input_path = args[i + 1];
                                if (nw.DirectoryExists(input_path) == false)
                                {
                                    throw (new Exception("-u1 指定した健診データディレクトリ存在していません"));
                                }
                            }
                            else
                            {
                                throw (new Exception("-u1 のあとに健診データディレクトリ指定がありません"));
                            }
                        }
                        else
                        {
                            throw (new Exception("-u1 のあとに健診データディレクトリ指定がありません"));
                        }
                    }
                    // Same check as -u1. When -u2 is absent the settlement directory falls back to
                    // the current-directory default below.
                    if (args[i] == "-u2")
                    {
                        if (i + 1 < args.Length)
                        {
                            if (args[i + 1][0] != '-')
                            {
                                kessai_path = args[i + 1];
                                if (nw.DirectoryExists(kessai_path) == false)
                                {
                                    throw (new Exception("-u2 指定した決済データディレクトリ存在していません"));
                                }
                            }
                            else
                            {
                                throw (new Exception("-u2 のあとに決済データディレクトリ指定がありません"));
                            }
                        }
                        else
                        {
                            throw (new Exception("-u2 のあとに決済データディレクトリ指定がありません"));
                        }
                    }
                    // Only the presence of a value is checked here. The path is not tested for
                    // existence.
                    if (args[i] == "-w") {
                        if (i + 1 < args.Length) {
                            if (args[i + 1][0] != '-') {
                                work_path = args[i + 1];
                            }
                            else {
                                throw (new Exception("-w のあとに作業用ディレクトリ指定がありません"));
                            }
                        }
                        else {
                            throw (new Exception("-w のあとに作業用ディレクトリ指定がありません"));
                        }
                    }
                    // Any value not starting with '-' is accepted and later handed to
                    // SetHokenshaPrefix.
                    if(args[i] == "-p"){
                        if (i + 1 < args.Length) {
                            if (args[i + 1][0] != '-') {
                                hokenshaPrefix = args[i + 1];
                            }
                            else {
                                throw (new Exception("-p のあとに値がありません"));
                            }
                        }
                        else {
                            throw (new Exception("-p のあとに値がありません"));
                        }
                    }
                    // Any one or two characters are accepted, not only digits: "A" and "AB" pass,
                    // "ABC" is refused. Whether -b was given at all is checked after the loop.
                    if(args[i] == "-b"){
                        if (i + 1 < args.Length) {
                            if (args[i + 1][0] != '-') {
                                FILE_KOUKAN_SYUBETSU = args[i + 1];
                                if (FILE_KOUKAN_SYUBETSU.Length == 0 || FILE_KOUKAN_SYUBETSU.Length > 2) {
                                    throw (new Exception("-b　交換種別コードは1文字または2文字です　"));
                                }
                            }
                            else {
                                throw (new Exception("-b のあとに値がありません"));
                            }
                        }
                        else {
                            throw (new Exception("-b のあとに値がありません"));
                        }
                    }

                    if(args[i]=="-c"){
                        if (i + 1 < args.Length) {
                            if (args[i + 1][0] != '-') {
                                RETRYKAISUU = args[i + 1];
                                // Exactly one digit is accepted, so "5x" and "12" are refused.
                                if (RETRYKAISUU.Length != 1 || RETRYKAISUU[0] < '0' || RETRYKAISUU[0] > '9') {
                                    throw (new Exception("-c　同日内送信回数は０以上９以下の１桁数字でなければなりません。"));
                                }
                            }
                            else {
                                throw (new Exception("-c のあとに値がありません"));
                            }
                        }
                        else {
                            throw (new Exception("-c のあとに値がありません"));
                        }
                    }
                    // Compared as strings against "1" to "4", so "5" and "01" are both refused.
                    if(args[i]=="-j"){
                        if (i + 1 < args.Length) {
                            if (args[i + 1][0] != '-') {
                                JIKKOU_KBN = args[i + 1];
                                if(JIKKOU_KBN != "1" && JIKKOU_KBN != "2" && JIKKOU_KBN!="3" && JIKKOU_KBN != "4"){
                                    throw (new Exception("-j　実施区分は１から４の１桁数字でなければなりません。"));
                                }
                            }
                            else {
                                throw (new Exception("-j のあとに値がありません"));
                            }
                        }
                        else {
                            throw (new Exception("-j のあとに値がありません"));
                        }
                    }
                    // Unlike the other options, an empty-string argument ("") counts as a value
                    // here. HOUKOKUBI then becomes empty and force_date keeps its current setting.
                    // A non-empty value must be eight digits such as 20080813, and the pattern
                    // checks only the form, so 20081399 also passes.
                    if(args[i]=="-t"){
                        if (i + 1 < args.Length) {
                            if (args[i + 1].Length == 0 || args[i + 1][0] != '-') {
                                HOUKOKUBI = args[i + 1];
                                if (HOUKOKUBI.Length > 0)
                                {
                                    Regex regexObj8 = new Regex(@"^[0-9]{8}$");
                                    if (!regexObj8.IsMatch(HOUKOKUBI))
                                    {
                                        throw (new Exception("-t　日付はYYYYMMDDの8桁文字列でなければなりません。"));
                                    }
                                    // Because -t sets this to false and -T sets it to true, the
                                    // later of the two decides. "-T 20080813 -t 20080901" ends
                                    // with date 20080901 and force_date false.
                                    force_date = false;
                                }
                            }
                            else {
                                throw (new Exception("-t のあとに値がありません"));
                            }
                        }
                        else {
                            throw (new Exception("-t のあとに値がありません"));
                        }

                    }
                    // Same date rules as -t, but it also sets force_date, which is passed on
                    // through SetParameter.
                    if(args[i]=="-T"){
                        if (i + 1 < args.Length) {
                            if (args[i + 1].Length == 0 || args[i + 1][0] != '-') {
                                HOUKOKUBI = args[i + 1];
                                if (HOUKOKUBI.Length > 0)
                                {
                                    Regex regexObj8 = new Regex(@"^[0-9]{8}$");
                                    if (!regexObj8.IsMatch(HOUKOKUBI))
                                    {
                                        throw (new Exception("-T　日付はYYYYMMDDの8桁文字列でなければなりません。"));
                                    }
                                    force_date = true;
                                }
                            }
                            else {
                                throw (new Exception("-T のあとに値がありません"));
                            }
                        }
                        else {
                            throw (new Exception("-T のあとに値がありません"));
                        }
                    }
                    // Replaces the startup-folder default for the schema directory. The path is
                    // tested here and tested again after the loop.
                    if (args[i] == "-e")
                    {
                        if (i + 1 < args.Length)
                        {
                            if (args[i + 1][0] != '-')
                            {
                                system_def_path = args[i + 1];
                                if (nw.DirectoryExists(system_def_path) == false)
                                {
                                    throw (new Exception("-e 指定したディレクトリは存在していません"));
                                }
                            }
                            else
                            {
                                throw (new Exception("-e のあとに値がありません"));
                            }
                        }
                        else
                        {
                            throw (new Exception("-e のあとに値がありません"));
                        }
                    }
                    // When given, the output directory must already exist. The work-directory
                    // default below is also built under this path.
                    if (args[i] == "-o")
                    {
                        if (i + 1 < args.Length)
                        {
                            if (args[i + 1][0] != '-')
                            {
                                output_path = args[i + 1];
                                if (nw.DirectoryExists(output_path) == false)
                                {
                                    throw (new Exception("-o 指定したディレクトリは存在していません"));
                                }
                            }
                            else
                            {
                                throw (new Exception("-o のあとに値がありません"));
                            }
                        }
                        else
                        {
                            throw (new Exception("-o のあとに値がありません"));
                        }
                    }
                    if(args[i]=="-m"){
                        if (i + 1 < args.Length) {
                            if (args[i + 1][0] != '-') {
                                // A non-numeric value such as "x" makes Int32.Parse throw a
                                // FormatException, which the catch reports in the runmode that was
                                // in effect before this -m.
                                int new_runmode = Int32.Parse(args[i+1]);//変換（誤りの報告は元のモードで行う）
                                    if(new_runmode!=1 &&new_runmode!=2){
                                        throw (new Exception("-m 実行モード指定が１でも２でもありません"));
                                    }
                                // Assigned only after the check, so a refused value never changes
                                // how later messages are shown.
                                runmode = new_runmode;
                            }
                            else {
                                throw (new Exception("-m のあとに値がありません"));
                            }
                        }
                        else {
                            throw (new Exception("-m のあとに値がありません"));
                        }
                    }
                    if (args[i] == "-k")
                    {
                        if (i + 1 < args.Length)
                        {
                            if (args[i + 1][0] != '-')
                            {
                                // Int32.Parse also throws on values too large for an int, such as
                                // "99999999999", and that error reaches the catch.
                                ari_max = Int32.Parse(args[i+1]);//変換
                                    if(ari_max<0){
                                            throw (new Exception("-k 仕分け件数指定が負数です"));
                                        }
                               
                            }
                            else
                            {
                                throw (new Exception("-k のあとに値がありません"));
                            }
                        }
                        else
                        {
                            throw (new Exception("-k のあとに値がありません"));
                        }
                    }
                    // The flag options take no value and only switch a default. Giving one twice
                    // has no further effect.
                    if (args[i]=="-z"){
                        arcflag = false;
                    }
                    if (args[i] == "-x")
                    {
                        schema_archive = false;
                    }
                    if (args[i] == "-y")
                    {
                        kessai_priority = true;
                    }
                    if (args[i] == "-a")
                    {
                        delete_work = false;
                    }
                    // Allows one to six digits, leading zeros included: "000123" passes the
                    // pattern and parses to 123, while "1234567" fails the length test. The parsed
                    // number exists only in start_number inside this block, and -s with no
                    // following value, or one starting with '-', changes nothing.
                    if (args[i] == "-s"){
                            if (i + 1 < args.Length) {
                                if (args[i + 1][0] != '-') {
                                    filename_periodnumber = args[i + 1];
                                    if(filename_periodnumber.Length>6 || filename_periodnumber.Length <= 0)
                                    {
                                        throw (new Exception("-s ファイル順番号の開始番号は6桁以内の数字でなければなりません。"));
                                    }else{
                                        Regex regexObj = new Regex(@"^[0-9]{1,6}$");
                                        if(!regexObj.IsMatch(filename_periodnumber))
                                        {
                                            throw(new Exception("-s ファイル順番号の開始番号は6桁以内の数字でなければなりません。"));
                                        }
                                        else{
                                            int start_number;
                                            if(!Int32.TryParse(filename_periodnumber,out start_number)){
                                                throw(new Exception("-s ファイル順番号の開始番号は6桁以内の数字でなければなりません。"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    // This tests args[0], not args[i], together with args.Length == 1, so it
                    // prints only for a lone -h. runmode is still 1 at that point because no -m
                    // can be present. After the text, the loop ends and the -u1 check below
                    // reports its error as well.
                    if(args[0]=="-h" &&args.Length==1 && runmode==1){
                        System.Console.WriteLine("使用方法 V1.22 R20080813");
                        System.Console.WriteLine(" -a 作業データをすべて残す");
                        System.Console.WriteLine(" -b ファイル交換情報に格納される交換種別コード１文字(必須)");
                        System.Console.WriteLine(" -c 同日での再送番号（０：初期値、０から９）");
                        System.Console.WriteLine(" -e システム定義ディレクトリ(XMLスキーマの所在)");
                        System.Console.WriteLine(" -g 出力対象とするデータの保険者番号８桁");
                        System.Console.WriteLine(" -G 提出先機関番号（市町村７桁、保険者８桁、代行機関8桁のいずれか）またはパラメータなし（事業者、学校など番号がない機関）");
                        System.Console.WriteLine(" -h これだけ単独で指定された場合のに引数の説明を表示");
                        System.Console.WriteLine(" -i 出力対象とするデータの健診機関番号１０桁");
                        System.Console.WriteLine(" -I 提出元機関番号８または１０桁または提出元保険者番号８桁");
                        System.Console.WriteLine(" -j 作成するアーカイブの実施区分コード指定(省略時1、他の健診報告 4)");
                        System.Console.WriteLine(" -k (未実装)出力時の仕分け件数を指定（ない場合には1000個ごとに別フォルダ、０だと別フォルダにしない)");
                        System.Console.WriteLine(" -m モード（1=コンソールから起動(省略時１) 2=Windows環境から呼び出される）");
                        System.Console.WriteLine(" -o 出力ディレクトリ");
                        System.Console.WriteLine(" -p 保険者振り分けフォルダ名のプレフィックス文字列（初期値 \"Hokensha-\")");
                        System.Console.WriteLine(" -s (未実装)フォルダ内のファイル名通し番号を指定番号を開始番号としてふり直す");
                        System.Console.WriteLine(" -t 提出年月日");
                        System.Console.WriteLine(" -T 提出年月日+アーカイブされるファイル名中の日付もそれに修正");
                        System.Console.WriteLine(" -u1 健診情報データディレクトリ(必須)");
                        System.Console.WriteLine(" -u2 決済情報データディレクトリ（決済もアーカイブするなら必須）");
                        System.Console.WriteLine(" -v  (未実装)出力モード 1 (常に出力＝初期値） 2（エラーのないファイルだけ出力） 3（一切出力しない");
                        System.Console.WriteLine(" -w  作業用ディレクトリ絶対パス指定（必須）。指定したパスは存在すること");
                        System.Console.WriteLine(" -x スキーマファイルをアーカイブしない");
                        System.Console.WriteLine(" -y 対応する決済ファイルがない場合には健診ファイルをアーカイブしない（決済ファイル優先モード）");
                        System.Console.WriteLine(" -z 出力時の自動圧縮しないオプション");
                    }
                }
                // Checked after the loop so that required options can appear anywhere in args.
                if (input_path == "")
                {
                    throw (new Exception("-u1　健診データファイルのあるディレクトリ指定がありません."));
                }
                // Without -o the output directory is the current directory plus
                // "\HcArcUserOutput". For example, C:\jobs becomes C:\jobs\HcArcUserOutput, and
                // the folder is not created here.
                if (output_path == "")
                {
                   output_dir = System.IO.Directory.GetCurrentDirectory() + "\\" + output_dir;
                }
                else
                {
                    output_dir = output_path;
                }
                // The schema default comes from the executable's folder, so it does not depend on
                // where the command is run from.
                if (system_def_path == "")
                {                         //システム定義ディレクトリは省略可能
                    system_dir = System.Windows.Forms.Application.StartupPath + "\\" + system_dir;
                }
                else
                {
                    system_dir = system_def_path;
                }
                // Applies to both the default and the -e path. A missing schema folder stops the
                // run before FolderHandler is created.
                if (nw.DirectoryExists(system_dir) == false)
                {
                    throw (new Exception("システム情報(スキーマファイル)が存在すべき" + system_dir + " ディレクトリが存在しません."));
                }
                // input_path was already required above, so input_dir always takes the -u1 value
                // at this point.
                if (input_path == "")
                {
                    input_dir = System.IO.Directory.GetCurrentDirectory() + "\\" + input_dir;
                }
                else
                {
                    input_dir = input_path;
                }
                // kessai_dir starts empty, so without -u2 this gives the current directory plus a
                // backslash, for example C:\jobs\.
                if (kessai_path == "")
                {
                        kessai_dir = System.IO.Directory.GetCurrentDirectory() + "\\" + kessai_dir;
                }
                else
                {
                    kessai_dir = kessai_path;
                }
                // With neither -o nor -w, a run from C:\jobs gives
                // C:\jobs\HcArcUserOutput\HcArcUserWork. This is the folder the finally block
                // deletes.
                if (work_path == "") {
                    work_dir = output_dir + "\\" + work_dir;
                }
                else {
                    work_dir = work_path;
                }
                // The -b value is required but can only be checked once every option has been
                // read.
                if (FILE_KOUKAN_SYUBETSU == "")
                {
                    throw (new Exception("-b オプションでファイル交換種別コードの設定が必須です."));
                }

               //parentFolder=分割の場合にディレクトリを子ディレクトリを振り分けて保存する。
               //parentFolder=分割の場合に保険者番号ディレクトリを作成する
                bool parentFolder=false;
                // Both this and parentFolder are fixed at false and passed to the FolderHandler
                // constructor, so no option on the command line changes them.
                bool passReplyFolder = false;
                // The resolved system_dir is passed, so the default schema folder is used when -e
                // was left out.
                FolderHandler fw = new FolderHandler(system_dir,work_dir,parentFolder,kessai_priority,passReplyFolder);
                // Without -p no prefix is set here. The help text names "Hokensha-" as the
                // starting value.
                if (hokenshaPrefix != null) {
                    fw.SetHokenshaPrefix(hokenshaPrefix);
                }
                //そのカレントにあるファイルを分類する。
                fw.FolderMng( input_dir ,kessai_dir, KENSHINKIKAN_NUMBER,HOKENJYA_NUMBER);

                // Called after FolderMng and before CreateArchiveFolder, so the submission
                // numbers, date, force_date, retry count and exchange code are in place before any
                // archive is built.
                fw.SetParameter(TEISHUTSUMOTO_NUMBER,TEISHUTU_NUMBER,JIKKOU_KBN,HOUKOKUBI,force_date,RETRYKAISUU,FILE_KOUKAN_SYUBETSU);

                // The sign of the returned count selects one of the three reports below: above
                // zero gives a success message with the count, below zero an error code, and zero
                // the "no archive made" message.
                int cnt = fw.CreateArchiveFolder(output_dir,arcflag,schema_archive);

                // runmode can only be 1 or 2 after parsing, so exactly one branch of each report
                // below runs.
                if(cnt > 0){
                    if (runmode == 1) {
                        Console.WriteLine("アーカイブ処理終了" + cnt + " 個のアーカイブが " + output_dir + " に作成されました.");
                    }
                    else if (runmode == 2) {
                        MessageBox.Show("アーカイブ処理終了" + cnt + " 個のアーカイブが " + output_dir + " に作成されました.", "終了");
                    }
                }
                // The negative value is shown as it is, with no text looked up for it.
                if (cnt < 0) {
                    if (runmode == 1) {
                        Console.WriteLine("アーカイブ処理エラー：コード=" + cnt);
                    }
                    else if (runmode == 2) {
                        MessageBox.Show("アーカイブ処理エラー：コード=" + cnt, "終了");
                    }
                }
                // Zero is reported as a normal finish with no archive created, not as an error.
                if (cnt == 0) {
                    if (runmode == 1) {
                        Console.WriteLine("アーカイブ処理終了.なんらかの理由でアーカイブファイルが作成されませんでした.");
                    }
                    else if (runmode == 2) {
                        MessageBox.Show("アーカイブ処理終了.なんらかの理由でアーカイブファイルが作成されませんでした.", "終了");
                    }
                }

            }catch(Exception err){
                // Every validation throw above lands here. The runmode value used is the last one
                // -m accepted (1 when none was), since a rejected -m value is never stored.
                if (runmode == 1) {
                    // In console mode the Exception message is printed after "エラー " and the
                    // program ends normally.
                    Console.WriteLine("エラー " + err.Message);
                }
                else if (runmode == 2) {
                    // In Windows mode the box uses the message as its text and again in its
                    // caption, with the Hand icon and an OK button.
                    MessageBox.Show(err.Message, "エラー " + err.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }finally{
                // Runs after both success and failure. If an error is thrown before the
                // directories are resolved, work_dir is still the bare default name, and
                // Directory.Exists checks it relative to the current directory.
                if ((delete_work) && System.IO.Directory.Exists(work_dir) )
                {
                    try {
                        // The recursive flag true removes all files and subfolders left in the
                        // work directory, not only an empty folder.
                        Directory.Delete(work_dir,true);
                    }catch(Exception e){
                        // A failed delete is printed on the console in both runmodes and is not
                        // thrown again, so it never hides the result already reported.
                        Console.WriteLine(
                            "作業ディレクトリ " + work_dir + "は次の理由により削除されませした." + e.Message);
                    }
                }
           }
   
        }
    }
}
