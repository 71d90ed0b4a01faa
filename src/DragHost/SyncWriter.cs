/*
 * Collects text lines grouped by a language key under a shared start value. It writes each group
 * into an XML node as a SYNC element followed by one P element per language. AddLine flushes the
 * pending group whenever the start value changes, so lines for one start must arrive together, and
 * a last WriteSync call is needed to write the final group.
 */
namespace DragHost {
    using ClipboardNames;
    using System;
    using System.Collections.Generic;
    using System.Xml;

    internal class SyncWriter {
        public System.Xml.XmlNode RootNode;
        public int StartValue;
        public readonly Dictionary<int, LinkedList<String>> LinesByClass;

        public SyncWriter(System.Xml.XmlNode rootNode) : base() {
            this.LinesByClass = new Dictionary<int, LinkedList<String>>();
            this.RootNode = rootNode;
            // -1 before any line; the flush triggered by the first AddLine writes nothing, since
            // no lines are pending yet.
            this.StartValue = -1;
        }

        public void AddLine(int language, String line, int start) {
            LinkedList<String> lines = null;
            if (this.StartValue != start) {
                // Flushing before StartValue changes stamps the pending lines with their own
                // start, not the new one.
                this.WriteSync();
                this.StartValue = start;
            }

            if (!this.LinesByClass.TryGetValue(language, out lines)) {
                lines = new LinkedList<String>();
                this.LinesByClass.Add(language, lines);
            }

            lines.AddLast(line);
            return;
        }

        public void WriteSync() {
            if (0 != this.LinesByClass.Count) {
                // SYNC and the P elements become siblings under RootNode, not nested; start 100
                // with two languages gives SYNC, P, P.
                XmlElement sync = this.RootNode.OwnerDocument.CreateElement("SYNC");
                sync.SetAttribute("Start", this.StartValue.ToString());
                this.RootNode.AppendChild(sync);
                foreach (KeyValuePair<int, LinkedList<String>> pair in this.LinesByClass) {
                    XmlElement paragraph = this.RootNode.OwnerDocument.CreateElement("P");
                    // The key, offset by one, indexes LanguageTable.Languages, and that entry's
                    // Primary name becomes the Class attribute.
                    paragraph.SetAttribute("Class", LanguageTable.Languages[pair.Key + 1].Primary);
                    LinkedList<String> lines = pair.Value;
                    int count = lines.Count;
                    int written = 0;
                    foreach (String line in lines) {
                        // Each line becomes a text node as it is; saving the document escapes it once.
                        paragraph.AppendChild(this.RootNode.OwnerDocument.CreateTextNode(line));
                        written = written + 1;
                        // BR goes only between lines: "a" and "b" give a, BR, b.
                        if (written != count) {
                            paragraph.AppendChild(this.RootNode.OwnerDocument.CreateElement("BR"));
                        }
                    }

                    this.RootNode.AppendChild(paragraph);
                }

                this.LinesByClass.Clear();
            }

            return;
        }
    }
}
