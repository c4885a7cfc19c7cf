// Stand-in for the SecurityElement of Unity's Mono class library, whose FromString parses XML.
// .NET's System.Security.SecurityElement.FromString always returns null, so this global class
// (found before the System.Security one by the files in the global namespace) parses for real.
// It converts to and from System.Security.SecurityElement. Mono.Xml.SecurityParser uses it too.
using System;
using System.Collections;
using System.Security;
using System.Xml;

public sealed class SecurityElement
{
    public string Tag;
    public string Text;
    Hashtable m_attributes;
    ArrayList m_children;

    public SecurityElement(string tag) { Tag = tag; }

    /// <summary>The attributes, or null when there are none (as the class library does).</summary>
    public Hashtable Attributes { get { return m_attributes; } }
    /// <summary>The child elements, or null when there are none.</summary>
    public ArrayList Children { get { return m_children; } }

    public void AddAttribute(string name, string value)
    {
        if (m_attributes == null)
        {
            m_attributes = new Hashtable();
        }
        m_attributes[name] = value;
    }

    public void AddChild(SecurityElement child)
    {
        if (m_children == null)
        {
            m_children = new ArrayList();
        }
        m_children.Add(child);
    }

    public string Attribute(string name)
    {
        return m_attributes == null ? null : (string)m_attributes[name];
    }

    public SecurityElement SearchForChildByTag(string tag)
    {
        if (m_children != null)
        {
            foreach (SecurityElement c in m_children)
            {
                if (c.Tag == tag)
                {
                    return c;
                }
            }
        }
        return null;
    }

    /// <summary>Parses one XML document; malformed XML throws XmlSyntaxException.</summary>
    public static SecurityElement FromString(string xml)
    {
        XmlDocument doc = new XmlDocument();
        try
        {
            doc.LoadXml(xml);
        }
        catch (XmlException e)
        {
            throw new XmlSyntaxException(e.LineNumber, e.Message);
        }
        return From(doc.DocumentElement);
    }

    static SecurityElement From(XmlElement x)
    {
        SecurityElement e = new SecurityElement(x.Name);
        foreach (XmlAttribute a in x.Attributes)
        {
            e.AddAttribute(a.Name, a.Value);
        }
        foreach (XmlNode n in x.ChildNodes)
        {
            if (n is XmlElement)
            {
                e.AddChild(From((XmlElement)n));
            }
            else if (n is XmlText || n is XmlCDataSection)
            {
                e.Text += n.Value;
            }
        }
        return e;
    }

    public static implicit operator System.Security.SecurityElement(SecurityElement e)
    {
        if (e == null)
        {
            return null;
        }
        System.Security.SecurityElement r = new System.Security.SecurityElement(e.Tag, e.Text == null ? null : System.Security.SecurityElement.Escape(e.Text));
        if (e.m_attributes != null)
        {
            foreach (DictionaryEntry a in e.m_attributes)
            {
                r.AddAttribute((string)a.Key, System.Security.SecurityElement.Escape((string)a.Value));
            }
        }
        if (e.m_children != null)
        {
            foreach (SecurityElement c in e.m_children)
            {
                r.AddChild(c);
            }
        }
        return r;
    }

    public static implicit operator SecurityElement(System.Security.SecurityElement e)
    {
        return e == null ? null : FromString(e.ToString());
    }

    public override string ToString() { return ((System.Security.SecurityElement)this).ToString(); }
}

namespace Mono.Xml
{
    /// <summary>Stand-in for Mono's SecurityParser: LoadXml, then ToXml gives the element tree.</summary>
    public class SecurityParser
    {
        global::SecurityElement m_root;
        public void LoadXml(string xml) { m_root = global::SecurityElement.FromString(xml); }
        public global::SecurityElement ToXml() { return m_root; }
    }
}
