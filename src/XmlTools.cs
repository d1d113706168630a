using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class XmlTools
{
  public XmlTools()
  {
    // Fills the type lookup tables once; outside the editor the static helpers read them through
    // This.
    GetAllXMLTypes();
  }

  public static XmlTools This
  {
    get { return Persistence.ServiceLocator.Instance().Get<XmlTools>(); }
  }

  /// <summary>
  /// Gets the name of the type that XmlSerialize uses to store the object.
  /// Keep in mind that in editor mode you get info about the editor dll instead of game dll.
  /// </summary>
  public static string GetXmlTypeName(Type t)
  {
    // In the editor the name comes from reflection on each call; otherwise it comes from the
    // cached table, falling back to the bare class name.
    if (Application.isEditor)
      return GetTypeName(t);

    string name;
    if (This.TypeToXmlType.TryGetValue(t, out name))
      return name;
    else
      return t.Name;
  }

  /// <summary>Returns a IEnumerable containing all XML Type Names</summary>
  public static IEnumerable<string> GetXmlTypeNames()
  {
    if (Application.isEditor)
      return GetAllXMLValidTypes().Select<Type, string>(GetTypeName);
    return This.XmlTypeToType.Keys;
  }

  /// <summary>
  /// Loads a XML file and deserializes it to a object
  /// </summary>
  public TType LoadXml<TType>(string fileName, bool logErrors = true) where TType : class
  {
    // Null means the file was missing, did not parse, or did not deserialize; a failed cast also
    // returns null, but is logged only when logErrors is set.
    var obj = LoadXml(fileName, typeof(TType), logErrors);
    if (obj == null)
      return null;

    var tt = obj as TType;
    if (tt == null)
    {
      if (logErrors)
        b.AppLog.Error("LoadXml(" + fileName + "): could not cast to " + typeof(TType).Name);
    }
    return tt;
  }

  /// <summary>
  /// Loads XML with the given type
  /// </summary>
  public static object LoadXml(string fileName, Type rootType = null, bool verbatim = true)
  {
    var xmlFile = b.AppLog.ReadTextFile(fileName); // IO
    // A missing file returns null without logging.
    if (xmlFile == null)
    {
      return null;
    }

    var obj = LoadXmlFromString(xmlFile, rootType, verbatim);
    if (obj == null)
    {
      if (verbatim)
        b.AppLog.Error("LoadXml(" + fileName + "): loading failed");
    }
    return obj;
  }

  /// <summary>
  /// Takes a XmlNode and deserializes it into a object.
  /// The node can be a root node or a element node.
  /// Root node deserialization is faster since we can pick the root type.
  /// </summary>
  /// <param name="rootNode">Root element or root node</param>
  /// <param name="rootType">Hint what root type may be</param>
  /// <param name="verbatim">Be chatty if this probble already fails</param>
  /// <returns>Deserialized object or null</returns>
  public static object LoadXml(XmlNode rootNode, Type rootType = null, bool verbatim = true)
  {
    var handle = b.AppLog.GetTime();
    // Kept outside the try so the timing log in finally can name the last type it saw.
    string rootTypeName = null;
    try
    {
      // remove all elements that has invalid xsi:type 
      // go trough all nodes
      var notFoundNodes = new List<XmlNode>();
      // Elements whose xsi:type is unknown are collected first and removed afterwards, so the node
      // list is not changed while it is being walked.
      var nodeList = rootNode.SelectNodes("//*");
      foreach (XmlNode child in nodeList)
      {
        // check current nodes for xsi:type info
        var xsiType = child.Attributes["xsi:type"];
        if (xsiType == null)
          continue;
        rootTypeName = xsiType.Value;
        var type = GetTypeByXMLName(rootTypeName);
        // if the type is unknown we can remove the xsi:type node since we will loose this element any way
        if (type == null && child.ParentNode != null)
        {
          if (verbatim)
            b.AppLog.Warning("LoadXml: skipping xsi:type '" + rootTypeName + "'");
          notFoundNodes.Add(child);
        }
      }
      foreach (var node in notFoundNodes)
        node.ParentNode.RemoveChild(node);

      using (var reader = new XmlNodeReader(rootNode))
      {
        reader.MoveToContent();
        // look if we know the fist element type
        rootTypeName = reader.Name;
        // The rootType hint is used only when its XML name equals the root element name; otherwise
        // the type is looked up from the element name.
        if (rootType == null || !GetXmlTypeName(rootType).Equals(rootTypeName))
        {
          // check type or try to find it
          rootType = GetTypeByXMLName(rootTypeName);
          if (rootType == null)
          {
            if (verbatim)
              b.AppLog.Error("LoadXmlFromString: deserialization not possible, type '" + rootTypeName + "' is unknown");
            return null;
          }
        }
        // get serializer for root type
        var xmlSerializer = GetSerializer(rootType, verbatim);

        // deserialize xml to object
        return xmlSerializer.Deserialize(reader);
      }
    }
    catch (Exception ex)
    {
      // XmlSerializer wraps its errors, so the inner exception is logged when there is one.
      b.AppLog.Error("LoadXmlFromString failed", ex.InnerException ?? ex);
    }
    finally
    {
      var parseTime = b.AppLog.GetTime() - handle;
      b.AppLog.Log(LogCat.PERFORMANCE, parseTime.ToString("0.00") + "s " + "LoadXmlFromString(" + rootTypeName + ")");
    }
    return null;
  }

  static XmlSerializer GetSerializer(Type rootType, bool verbatim)
  {
    // The types marked with XmlDynamicTypeAttribute are passed as extra types so that elements
    // with their xsi:type can be deserialized into them.
    var xmlSerializer = new XmlSerializer(rootType, This.DynamicXmlIncludeTypes);
    // try to get most information as possible
    if (verbatim)
    {
      xmlSerializer.UnknownElement += delegate(object src, XmlElementEventArgs e)
                                      {
                                        b.AppLog.Error(string.Format("LoadXml<{0}>: unknown element:{1}", rootType.Name, e.Element.Name));
                                      };
      xmlSerializer.UnknownNode += delegate(object src, XmlNodeEventArgs e)
      {
        b.AppLog.Error(string.Format("LoadXml<{0}>: unknown node:{1}\t{2}", rootType.Name, e.Name, e.Text));
      };
      xmlSerializer.UnknownAttribute += delegate(object src, XmlAttributeEventArgs e)
                                        {
                                          // xsi:type are always in when we run deserialization this way
                                          if (e.Attr.Name.Equals("xsi:type"))
                                            return;

                                          b.AppLog.Error(string.Format("LoadXml: unknown attribute {0}='{1}'", e.Attr.Name, e.Attr.Value));
                                        };

    }
    return xmlSerializer;
  }

  /// <summary>
  /// Takes a valid(!) XML String and makes a object out of it
  /// </summary>
  public static object LoadXmlFromString(string data, Type rootType = null, bool verbatim = true)
  {
    var root = new XmlDocument();
    // With no resolver, nothing outside the string is fetched while parsing.
    root.XmlResolver = null;
    try
    {
      // load xml from file
      root.Load(new StringReader(data));
    }
    catch (XmlException ex)
    {
      // A parse failure is logged but not returned; the document still goes to LoadXml, which then
      // has no root element to match.
      if (verbatim)
        b.AppLog.Error("LoadXmlFromString: loading XmlDocument failed", ex);
    }

    return LoadXml(root, rootType, verbatim);
  }

  /// <summary>
  /// Takes a object annd serializes it. Possible null 
  /// reference exception if obj is a unknown object
  /// </summary>
  /// <param name="obj">Object with xmlserialisation properties.</param>
  public void SaveXml(string fileName, object obj)
  {
    var handle = b.AppLog.GetTime();

    try
    {
      // The file is overwritten, not appended to.
      using (TextWriter tw = new StreamWriter(fileName, false))
      {
        var xs = new XmlSerializer(obj.GetType(), This.DynamicXmlIncludeTypes);
        xs.Serialize(tw, obj);
      }
    }
    catch (Exception ex)
    {
      b.AppLog.Error("Failed to save " + fileName, ex.InnerException ?? ex);
    }
    finally
    {
      var saveTime = b.AppLog.GetTime() - handle;
      b.AppLog.Log(LogCat.PERFORMANCE, saveTime.ToString("0.00") + "s " + "SaveXml(" + fileName + ")");
    }
  }

  /// <summary>
  /// Serialize a object to a string. You mostly need this in thread based serializations.
  /// </summary>
  public string SaveXml(object obj)
  {
    var handle = b.AppLog.GetTime();
    try
    {
      using (StringWriter sw = new StringWriter())
      {
        var xs = new XmlSerializer(obj.GetType(), This.DynamicXmlIncludeTypes);
        xs.Serialize(sw, obj);
        return sw.ToString();
      }
    }
    catch (Exception ex)
    {
      b.AppLog.Error("Failed to save " + obj.GetType().Name, ex.InnerException ?? ex);
    }
    finally
    {
      var saveTime = b.AppLog.GetTime() - handle;
      b.AppLog.Log(LogCat.PERFORMANCE, saveTime.ToString("0.00") + "s " + "SaveXml(" + obj.GetType().Name + ")");
    }
    // An empty string means serialization failed and the error was logged.
    return string.Empty;
  }

  void GetAllXMLTypes()
  {
    XmlTypeToType = new Dictionary<string, Type>();
    TypeToXmlType = new Dictionary<Type, string>();

    // find all types that have the XmlDynamicTypeAttribute
    var xmlDyn = new List<Type>();
    var types = GetAllXMLValidTypes();
    foreach (var type in types)
    {
      var name = GetTypeName(type);
      // Indexer assignment means two types with the same XML name do not throw; the one enumerated
      // later wins.
      XmlTypeToType[name] = type;
      TypeToXmlType[type] = name;

      // Passing false means only types that carry the attribute themselves are included, not
      // subclasses that inherit it.
      var attribs = ((XmlDynamicTypeAttribute[])type.GetCustomAttributes(typeof(XmlDynamicTypeAttribute), false)).FirstOrDefault();
      if (attribs != null)
        xmlDyn.Add(type);
    }
    DynamicXmlIncludeTypes = xmlDyn.ToArray();
  }

  static Type GetTypeByXMLName(string name)
  {
    Type type;

    if (Application.isEditor)
      return GetAllXMLValidTypes().FirstOrDefault(f => GetTypeName(f).Equals(name));
    if (This.XmlTypeToType.TryGetValue(name, out type))
      return type;
    return null;
  }

  static string GetTypeName(Type type)
  {
    // For example, a class XmlFoo with [XmlType("foo")] maps to "foo"; without the attribute it
    // maps to "XmlFoo".
    var attrib = ((XmlTypeAttribute[])type.GetCustomAttributes(typeof(XmlTypeAttribute), false)).FirstOrDefault();
    if (attrib != null)
      return attrib.TypeName;
    return type.Name;
  }

  /// <summary>Enumerates all types in the executing assembly whose name starts with "Xml".</summary>
  static IEnumerable<Type> GetAllXMLValidTypes()
  {
    // The name prefix check is case-sensitive and also matches non-data types, such as a class
    // named XmlTools.
    return Assembly.GetExecutingAssembly().GetTypes().Where(f => f.Name.StartsWith("Xml"));
  }

  // attribute XSI:type to CLR Type
  Dictionary<string, Type> XmlTypeToType;

  // CLR type to XSI:type attribut
  Dictionary<Type, string> TypeToXmlType;

  Type[] DynamicXmlIncludeTypes;
}
