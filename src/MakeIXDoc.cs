/*
 * Writes the index document for an archive. It holds the interaction type, creation date, sender
 * and receiver ids, category and record count, each as a single-attribute element under index. The
 * two internal static helpers are shared with GenSumXML, so both documents get the same writer
 * settings and element shape.
 */
using System;
using System.Xml;

namespace HcArc
{
  /**
  * 交換用基本情報ファイル(ix08_V08.xml)の作成
  */
  public class MakeIXDoc {

    /**
     * コンストラクタ
     * systemFolder 機能フォルダ(スキーマの所在)。書き出しには使わない
     */
    public MakeIXDoc(string systemFolder) {
    }

    /**
     * 交換用基本情報ファイルの書き出し
     * file            出力ファイル
     * interactionType 交換種別コード(-b)
     * date            作成年月日
     * senderNo        提出元機関番号
     * receiverNo      提出先機関番号
     * category        実施区分(-j)
     * count           アーカイブに格納するファイル数
     */
    public void generate(string file,
                         string interactionType,
                         string date,
                         string senderNo,
                         string receiverNo,
                         string category,
                         int count) {
      // Disposing the writer at the end of the using block flushes it and closes the file.
      using (XmlWriter w = CreateWriter(file)) {
        w.WriteStartElement("index");
        WriteAttributeElement(w, "interactionType", "code", interactionType);
        WriteAttributeElement(w, "creationTime", "value", date);
        // The sender and receiver pairs each add one level of nesting: <sender><id
        // extension="..."/></sender>.
        w.WriteStartElement("sender");
        WriteAttributeElement(w, "id", "extension", senderNo);
        w.WriteEndElement();
        w.WriteStartElement("receiver");
        WriteAttributeElement(w, "id", "extension", receiverNo);
        w.WriteEndElement();
        WriteAttributeElement(w, "serviceEventType", "code", category);
        // The value is written as given; it is not counted here.
        WriteAttributeElement(w, "totalRecordCount", "value", count.ToString());
        w.WriteEndElement();
      }
    }

    /**
     * UTF-8 (BOMなし)、字下げありで書き出す XmlWriter
     */
    internal static XmlWriter CreateWriter(string file) {
      XmlWriterSettings settings = new XmlWriterSettings();
      // Passing false to UTF8Encoding leaves out the byte order mark.
      settings.Encoding = new System.Text.UTF8Encoding(false);
      settings.Indent = true;
      // Creating the writer from a path creates the file, or overwrites an existing one.
      return XmlWriter.Create(file, settings);
    }

    /**
     * 属性ひとつだけの要素 <name attr="value"/> を書く
     */
    internal static void WriteAttributeElement(XmlWriter w, string name, string attr, string value) {
      w.WriteStartElement(name);
      w.WriteAttributeString(attr, value);
      w.WriteEndElement();
    }
  }
}
