/*
 * Serializable string key/value pair whose two fields XmlSerializer writes as the attributes Key
 * and Value.
 */
using System;
using System.Xml.Serialization;


namespace Xceed.Chart.Utilities
{
[Serializable()]
public struct KeyValuePair
{
  public KeyValuePair(string key, string value)
  {
    Key = key;
    Value = value;
  }

  [XmlAttribute()]
  public string Key;

  [XmlAttribute()]
  public string Value;
}

} // End Namespace
