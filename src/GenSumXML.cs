/*
 * Adds up four amount attributes across every c*.xml claim file in a folder and writes the totals,
 * the claim file count and the category as one summary document. generate first loads each claim
 * file and adds each matching value attribute into a totals array. It then writes the summary
 * through the MakeIXDoc writer helpers. amountNames and totalNames are paired by index, so both
 * arrays must keep the same length and order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace HcArc
{
  /**
  * 集計情報ファイル(su08_V08.xml)の作成
  */
  public class GenSumXML {

    /**
     * 決済ファイルから合計する要素名と、集計情報ファイルに書く要素名
     */
    private static readonly string[] amountNames = {
      "costAmount", "paymentAmount", "claimAmount", "paymentByOtherProgram" };
    private static readonly string[] totalNames = {
      "totalCostAmount", "totalPaymentAmount", "totalClaimAmount", "totalPaymentByOtherProgram" };

    /**
     * コンストラクタ
     * systemFolder 機能フォルダ(スキーマの所在)。書き出しには使わない
     */
    public GenSumXML(string systemFolder) {
    }

    /**
     * 集計情報ファイルの書き出し
     * file         出力ファイル
     * claimsFolder 決済ファイル(c*.xml)のあるフォルダ
     * category     実施区分(-j)
     */
    public void generate(string file, string claimsFolder, string category) {
      decimal[] totals = new decimal[amountNames.Length];
      string[] claims = Directory.GetFiles(claimsFolder, "c*.xml");
      foreach (string claim in claims) {
        XmlDocument doc = new XmlDocument();
        doc.Load(claim);
        // 要素がなければ 0 を足したことになる
        for (int i = 0; i < amountNames.Length; i++) {
          // local-name() matches the element whatever its namespace. When one file holds several
          // matching elements, all of them are added.
          foreach (XmlNode v in doc.SelectNodes("//*[local-name()='" + amountNames[i] + "']/@value")) {
            // In the test workspace, A/X costAmount is 1000 + 2000 = 3000.
            totals[i] += decimal.Parse(v.Value, NumberStyles.Number, CultureInfo.InvariantCulture);
          }
        }
      }

      using (XmlWriter w = MakeIXDoc.CreateWriter(file)) {
        w.WriteStartElement("summary");
        MakeIXDoc.WriteAttributeElement(w, "serviceEventType", "code", category);
        // The subject count is the number of claim files found, not the number of elements summed.
        MakeIXDoc.WriteAttributeElement(w, "totalSubjectCount", "value", claims.Length.ToString());
        for (int i = 0; i < totalNames.Length; i++) {
          MakeIXDoc.WriteAttributeElement(w, totalNames[i], "value",
                                          totals[i].ToString(CultureInfo.InvariantCulture));
        }
        w.WriteEndElement();
      }
    }
  }
}
