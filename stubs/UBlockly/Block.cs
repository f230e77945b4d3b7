// Stand-in for UBlockly (the Unity block-coding library): the block model of a workspace (Block,
// its fields and inputs, the variables), as loaded from and written to the workspace XML.
using System.Collections.Generic;
using System.Xml;

namespace UBlockly
{
    public sealed class BlockField
    {
        public string Name;
        public string Value;
        /// <summary>The field's other XML attributes (a variable's id and type), kept for writing back.</summary>
        public List<KeyValuePair<string, string>> Attributes = new List<KeyValuePair<string, string>>();
    }

    public sealed class BlockInput
    {
        public string Name;
        /// <summary>True for a &lt;statement&gt; (a chain of blocks), false for a &lt;value&gt;.</summary>
        public bool IsStatement;
        public Block TargetBlock;
        public Block ShadowBlock;

        /// <summary>The connected block, else the shadow block that stands in the socket.</summary>
        public Block Connected
        {
            get { return TargetBlock ?? ShadowBlock; }
        }
    }

    public sealed class Block
    {
        /// <summary>The block's XML attributes in order (type, id, x, y, ...), kept for writing back.</summary>
        public List<KeyValuePair<string, string>> Attributes = new List<KeyValuePair<string, string>>();
        public bool IsShadow;
        public List<BlockField> Fields = new List<BlockField>();
        public List<BlockInput> Inputs = new List<BlockInput>();
        public Block NextBlock;
        public Block ParentBlock;
        /// <summary>Child elements the model does not read (mutation, comment, data), written back as they were.</summary>
        public List<XmlElement> Extras = new List<XmlElement>();

        public string Type
        {
            get { return GetAttribute("type"); }
        }

        public string ID
        {
            get { return GetAttribute("id"); }
        }

        public string GetAttribute(string name)
        {
            foreach (var pair in Attributes)
            {
                if (pair.Key == name)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        /// <summary>The text of the named field, or null when the block has no such field.</summary>
        public string GetFieldValue(string name)
        {
            foreach (BlockField field in Fields)
            {
                if (field.Name == name)
                {
                    return field.Value;
                }
            }
            return null;
        }

        public BlockInput GetInput(string name)
        {
            foreach (BlockInput input in Inputs)
            {
                if (input.Name == name)
                {
                    return input;
                }
            }
            return null;
        }

        /// <summary>The block in the named input (the shadow when nothing else is there), or null.</summary>
        public Block GetInputTargetBlock(string name)
        {
            return GetInput(name)?.Connected;
        }
    }

    public sealed class VariableModel
    {
        public string Type;
        public string ID;
        public string Name;
    }

    /// <summary>
    /// The top blocks and variables of one workspace.
    /// </summary>
    public sealed class Workspace
    {
        public List<Block> TopBlocks = new List<Block>();
        public List<VariableModel> Variables = new List<VariableModel>();
        /// <summary>Top-level elements other than blocks and variables (workspace comments), kept for writing back.</summary>
        public List<XmlElement> Extras = new List<XmlElement>();
        /// <summary>The XML namespace of the loaded document, used again when writing.</summary>
        public string NamespaceURI = "";

        public void Clear()
        {
            TopBlocks.Clear();
            Variables.Clear();
            Extras.Clear();
        }
    }
}
