/*
 * Keeps configuration as a two-level XML tree: a root element holding section elements, each
 * holding entry elements whose text is the value. Loading from a file either succeeds or falls
 * back to a fresh document with only a declaration and an ElbetoConfig root, and Loaded reports
 * which happened. Getters find an entry by the first matching name at each level and convert its
 * text. Overloads without a default throw ElbetoConfigException when the entry is missing or
 * unconvertible, while defaulted ones fall back only when it is missing. Setters create missing
 * sections and entries in memory, and nothing reaches disk until Save or SaveAs.
 */
using System.Xml;
using System.Globalization;

namespace IxtaNo
{
	public class ElbetoXmlConfig
	{
    private string f_filename;
    private XmlNode f_rootnode;
    private XmlDocument f_doc = new XmlDocument();
    /// <summary>
    /// True only after a successful file load or save, never for the empty fallback document.
    /// </summary>
    private bool f_loaded;

		public ElbetoXmlConfig()
    {
      //Creating an empty document
      create_empty_document();
    }
    /// <summary>
    /// A missing or malformed file does not throw here; check Loaded afterwards.
    /// </summary>
    public ElbetoXmlConfig(string a_filename)
    {
      f_filename = a_filename;
      Load();
    }
    
    public void Reload()
    {
      // A new document is needed because XmlDocument.Load onto a failed or edited document would
      // mix in old nodes; Load then resets f_rootnode.
      f_doc = new XmlDocument();
      f_loaded = false;
      Load();
    }

    private void Load()
    {
      try {
        // With no resolver, external DTDs and entities referenced by the file are not fetched.
        f_doc.XmlResolver = null;
        f_doc.Load(f_filename);
        f_loaded = true;
      }
      catch {
        // a partly loaded document (e.g. its declaration) is dropped
        f_doc = new XmlDocument();
        create_empty_document();
        f_loaded = false;
      }
      // After a successful load this is the file's own root element, whatever its name.
      f_rootnode = f_doc.DocumentElement;
    }

    private void create_empty_document()
    {
      f_doc.AppendChild(f_doc.CreateXmlDeclaration("1.0", "UTF-8", "yes"));
      f_rootnode = f_doc.CreateElement("ElbetoConfig");
      f_doc.AppendChild(f_rootnode);
      f_rootnode = f_doc.DocumentElement;
    }
    

    public bool Loaded { get { return f_loaded; } }

    public void Save()
    {
      // f_filename is only set by the filename constructor.
      SaveAs(f_filename);
    }
    public void SaveAs(string a_filename)
    {
      f_doc.Save(a_filename);
      // The path is not remembered, so a later Save still writes to the constructor's file.
      f_loaded = true;
    }

    /// <summary>
    /// Returns the first direct child with that name, so later duplicates are ignored; a null base
    /// returns null, letting find_entry chain through a missing section.
    /// </summary>
    private XmlNode find_node(XmlNode base_node,string a_name)
    {
      if (base_node == null) {
        return null;
      }
      if (!base_node.HasChildNodes) {
        return null;
      }
      XmlNode i;
      for(i=base_node.FirstChild;i != null;i=i.NextSibling) {
        if (i.Name == a_name) {
          return i;
        }
      }
      return null;
    }
    private XmlNode find_section(string a_name)
    {
      return find_node(f_rootnode, a_name);
    }
    private XmlNode find_entry(string a_section, string a_name)
    {
      return find_node(find_section(a_section), a_name);
    }

    public bool HasEntry(string a_section, string a_name)
    {
      XmlNode entry = find_entry(a_section,a_name);
      if (entry == null) return false;
      return true;
    }

    public string GetString(string a_section, string a_name)
    {
      string ret = "";
      try {
        // A missing entry makes find_entry return null, and the resulting NullReferenceException
        // is turned into ElbetoConfigException below; an empty element yields "".
        ret = find_entry(a_section,a_name).InnerText;
      }
      catch {
        throw new ElbetoConfigException("Value not found for item " + a_name);
      }
      return ret;
    }
    public string GetString(string a_section, string a_name, string a_default)
    {
      try {
        return GetString(a_section,a_name);
      }
      catch {
        return a_default;
      }
    }
    
    public int GetInt(string a_section, string a_name)
    {
      string str = GetString(a_section,a_name);
      try { return System.Convert.ToInt32(str); } catch
      { throw new ElbetoConfigException("Error converting config value to int name=" + a_section + "/" + a_name + " value=" + str); }
    }
    public int GetInt(string a_section, string a_name, int a_default)
    {
      // The default is stringified and reparsed, so a present but non-numeric value still throws
      // rather than falling back.
      string str = GetString(a_section,a_name,a_default.ToString());
      try { return System.Convert.ToInt32(str); } catch
      { throw new ElbetoConfigException("Error converting config value to int name=" + a_section + "/" + a_name + " value=" + str); }
    }
    
    public decimal GetDecimal(string a_section, string a_name)
    {
      string str = GetString(a_section,a_name);
      // Invariant culture means "1.5" parses the same on every machine, matching how SetValue
      // writes decimals.
      try { return System.Convert.ToDecimal(str,CultureInfo.InvariantCulture); } catch
      { throw new ElbetoConfigException("Error converting config value to decimal name=" + a_section + "/" + a_name + " value=" + str); }
    }
    public decimal GetDecimal(string a_section, string a_name, decimal a_default)
    {
      string str;
      try {
        str = GetString(a_section,a_name);
      }
      catch {
        return a_default;
      }
      try { return System.Convert.ToDecimal(str,CultureInfo.InvariantCulture); } catch
      { throw new ElbetoConfigException("Error converting config value to decimal name=" + a_section + "/" + a_name + " value=" + str); }
    }
    
    /// <summary>
    /// Tries integer, then decimal, then words; for example " 2 " gives true, "0.0" fails as Int64
    /// but is decimal 0 so gives false, "Yes" gives true, blank gives false, and "maybe" throws.
    /// </summary>
    private bool string2bool(string a_section, string a_name, string x_val)
    {
      string str = x_val.Trim();
      str = str.ToLowerInvariant();
      if (str == "") return false;
      long lval;
      try
      {
        lval = System.Convert.ToInt64(str);
        if (lval == 0) return false;
        return true;
      }
      catch {};

      decimal dval;
      try
      {
        dval = System.Convert.ToDecimal(str,CultureInfo.InvariantCulture);
        if (dval == 0) return false;
        return true;
      }
      catch {};

      if (str == "true" || str == "on" || str == "yes") return true;
      if (str == "false" || str == "off" || str == "no") return false;
      throw new ElbetoConfigException("Error converting config value to bool name=" + a_section + "/" + a_name + " value=" + x_val);
    }
    public bool GetBool(string a_section, string a_name)
    {
      string val = GetString(a_section,a_name);
      return string2bool(a_section,a_name,val);
    }
    public bool GetBool(string a_section, string a_name, bool a_default)
    {
      string val;
      try {
        val = GetString(a_section,a_name);
      }
      catch {
        return a_default;
      }
      return string2bool(a_section,a_name,val);
    }
    

    public void SetValue(string a_section, string a_name, string a_value)
    {
      // Only the first matching entry is updated, mirroring which one the getters read.
      XmlNode entry = find_entry(a_section,a_name);
      if (entry != null) {
        entry.InnerText = a_value;
        return;
      }
      XmlNode sec = find_section(a_section);
      if (sec == null) {
        sec = f_doc.CreateElement(a_section);
        f_rootnode.AppendChild(sec);
      }
      entry = f_doc.CreateElement(a_name);
      sec.AppendChild(entry);
      entry.InnerText = a_value;
    }
    public void SetValue(string a_section, string a_name, int a_value)
    {
      SetValue(a_section,a_name,a_value.ToString());
    }
    public void SetValue(string a_section, string a_name, decimal a_value)
    {
      // Invariant formatting keeps the value readable by GetDecimal regardless of culture.
      SetValue(a_section,a_name,a_value.ToString(CultureInfo.InvariantCulture));
    }
    public void SetValue(string a_section, string a_name, bool a_value)
    {
      // Booleans are stored as "1" or "0", which string2bool reads back through its integer
      // branch.
      if (a_value) {
        SetValue(a_section,a_name,"1");
      }
      else {
        SetValue(a_section,a_name,"0");
      }
    }
	}
}
