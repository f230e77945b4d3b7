// Stand-in for UBlockly (the Unity block-coding library): Xml, between the workspace XML text, its
// DOM and the block model (<xml><variables>..</variables><block type id x y><field name>..</field>
// <value name>..</value><statement name>..</statement><next>..</next></block></xml>).
using System.Collections.Generic;
using System.Xml;

namespace UBlockly
{
    public static class Xml
    {
        public static XmlElement TextToDom(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text);
            return doc.DocumentElement;
        }

        public static string DomToText(XmlNode dom)
        {
            return dom.OuterXml;
        }

        /// <summary>
        /// Adds the blocks and variables of the DOM (its &lt;xml&gt; element or document) to the workspace.
        /// </summary>
        public static void DomToWorkspace(XmlNode dom, Workspace workspace)
        {
            XmlElement root = dom is XmlDocument doc ? doc.DocumentElement : (XmlElement)dom;
            workspace.NamespaceURI = root.NamespaceURI;
            foreach (XmlNode node in root.ChildNodes)
            {
                if (!(node is XmlElement element))
                {
                    continue;
                }
                switch (element.LocalName)
                {
                    case "variables":
                        foreach (XmlNode v in element.ChildNodes)
                        {
                            if (v is XmlElement ve && ve.LocalName == "variable")
                            {
                                workspace.Variables.Add(new VariableModel
                                {
                                    Type = ve.GetAttribute("type"),
                                    ID = ve.GetAttribute("id"),
                                    Name = ve.InnerText
                                });
                            }
                        }
                        break;
                    case "block":
                    case "shadow":
                        workspace.TopBlocks.Add(DomToBlock(element, null));
                        break;
                    default:
                        workspace.Extras.Add(element);
                        break;
                }
            }
        }

        public static Block DomToBlock(XmlElement element, Block parent)
        {
            Block block = new Block();
            block.ParentBlock = parent;
            block.IsShadow = element.LocalName == "shadow";
            foreach (XmlAttribute attr in element.Attributes)
            {
                block.Attributes.Add(new KeyValuePair<string, string>(attr.Name, attr.Value));
            }
            foreach (XmlNode node in element.ChildNodes)
            {
                if (!(node is XmlElement child))
                {
                    continue;
                }
                switch (child.LocalName)
                {
                    case "field":
                        BlockField field = new BlockField { Name = child.GetAttribute("name"), Value = child.InnerText };
                        foreach (XmlAttribute attr in child.Attributes)
                        {
                            if (attr.Name != "name")
                            {
                                field.Attributes.Add(new KeyValuePair<string, string>(attr.Name, attr.Value));
                            }
                        }
                        block.Fields.Add(field);
                        break;
                    case "value":
                    case "statement":
                        BlockInput input = new BlockInput { Name = child.GetAttribute("name"), IsStatement = child.LocalName == "statement" };
                        foreach (XmlNode n in child.ChildNodes)
                        {
                            if (n is XmlElement b && b.LocalName == "block")
                            {
                                input.TargetBlock = DomToBlock(b, block);
                            }
                            else if (n is XmlElement s && s.LocalName == "shadow")
                            {
                                input.ShadowBlock = DomToBlock(s, block);
                            }
                        }
                        block.Inputs.Add(input);
                        break;
                    case "next":
                        foreach (XmlNode n in child.ChildNodes)
                        {
                            if (n is XmlElement b && (b.LocalName == "block" || b.LocalName == "shadow"))
                            {
                                block.NextBlock = DomToBlock(b, block);
                            }
                        }
                        break;
                    default:
                        block.Extras.Add(child);
                        break;
                }
            }
            return block;
        }

        /// <summary>
        /// The workspace as an &lt;xml&gt; element, in the form DomToWorkspace reads.
        /// </summary>
        public static XmlElement WorkspaceToDom(Workspace workspace)
        {
            XmlDocument doc = new XmlDocument();
            string ns = workspace.NamespaceURI;
            XmlElement root = doc.CreateElement("xml", ns);
            doc.AppendChild(root);
            if (workspace.Variables.Count > 0)
            {
                XmlElement variables = doc.CreateElement("variables", ns);
                foreach (VariableModel v in workspace.Variables)
                {
                    XmlElement ve = doc.CreateElement("variable", ns);
                    ve.SetAttribute("type", v.Type ?? "");
                    ve.SetAttribute("id", v.ID ?? "");
                    ve.InnerText = v.Name ?? "";
                    variables.AppendChild(ve);
                }
                root.AppendChild(variables);
            }
            foreach (XmlElement extra in workspace.Extras)
            {
                root.AppendChild(doc.ImportNode(extra, true));
            }
            foreach (Block block in workspace.TopBlocks)
            {
                root.AppendChild(BlockToDom(doc, ns, block));
            }
            WriteEndTags(root);
            return root;
        }

        /// <summary>
        /// Empty elements are written &lt;a&gt;&lt;/a&gt;, as the editor writes them.
        /// </summary>
        private static void WriteEndTags(XmlElement element)
        {
            if (!element.HasChildNodes)
            {
                element.IsEmpty = false;
            }
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement e)
                {
                    WriteEndTags(e);
                }
            }
        }

        public static XmlElement BlockToDom(XmlDocument doc, string ns, Block block)
        {
            XmlElement element = doc.CreateElement(block.IsShadow ? "shadow" : "block", ns);
            foreach (var pair in block.Attributes)
            {
                element.SetAttribute(pair.Key, pair.Value);
            }
            foreach (XmlElement extra in block.Extras)
            {
                element.AppendChild(doc.ImportNode(extra, true));
            }
            foreach (BlockField field in block.Fields)
            {
                XmlElement fe = doc.CreateElement("field", ns);
                fe.SetAttribute("name", field.Name);
                foreach (var pair in field.Attributes)
                {
                    fe.SetAttribute(pair.Key, pair.Value);
                }
                fe.InnerText = field.Value ?? "";
                element.AppendChild(fe);
            }
            foreach (BlockInput input in block.Inputs)
            {
                XmlElement ie = doc.CreateElement(input.IsStatement ? "statement" : "value", ns);
                ie.SetAttribute("name", input.Name);
                if (input.ShadowBlock != null)
                {
                    ie.AppendChild(BlockToDom(doc, ns, input.ShadowBlock));
                }
                if (input.TargetBlock != null)
                {
                    ie.AppendChild(BlockToDom(doc, ns, input.TargetBlock));
                }
                element.AppendChild(ie);
            }
            if (block.NextBlock != null)
            {
                XmlElement next = doc.CreateElement("next", ns);
                next.AppendChild(BlockToDom(doc, ns, block.NextBlock));
                element.AppendChild(next);
            }
            return element;
        }
    }
}
