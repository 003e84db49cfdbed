/*
 * Loads XML from a file or from a Schemas resource, skipping comments and whitespace. It also
 * reads typed values from a node's attributes or from child elements. Every getter returns its
 * default when the node is null or the attribute or child is absent. A present but malformed value
 * throws from Parse instead of falling back. Vectors and colors are comma-separated, and colors
 * take 0 to 255 parts.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class XMLHelper
{
	/// <summary>
	/// Reads from a file path; the reader is closed once the document is loaded.
	/// </summary>
	public static XmlDocument Load(string filename)
	{
		XmlDocument document = new XmlDocument();
		XmlReaderSettings settings = new XmlReaderSettings();
		// Skipping comments and whitespace keeps ChildNodes free of comment and whitespace nodes,
		// so callers walking children see only content. A missing or malformed file throws out of
		// this method.
		settings.IgnoreComments = true;
		settings.IgnoreWhitespace = true;

		using (XmlReader reader = XmlReader.Create(filename, settings))
		{
			document.Load(reader);
		}
		return document;
	}
	
	public static XmlDocument LoadResource(string filename)
	{
		XmlDocument document = new XmlDocument();
		
		// The name is always looked up under Schemas/. A null return means no such TextAsset, so
		// callers must check before use.
		TextAsset data = Resources.Load("Schemas/" + filename) as TextAsset;
		
		if(data != null)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			settings.IgnoreWhitespace = true;
			
			XmlReader reader = XmlReader.Create(new System.IO.StringReader(data.text), settings);
			document.Load(reader);
			
			return document;
		}
		
		return null;
	}
	
	// Attribute Getters
	public static int GetAttributeInt(XmlNode node, string name, int defaultValue = 0)
	{
		if(node != null && node.Attributes[name] != null)
			return int.Parse(node.Attributes[name].Value);
		
		return defaultValue;
	}
	
	public static float GetAttributeFloat(XmlNode node, string name, float defaultValue = 0.0f)
	{
		// Numbers use a dot for decimals whatever the device locale.
		if(node != null && node.Attributes[name] != null)
			return float.Parse(node.Attributes[name].Value, CultureInfo.InvariantCulture);
		
		return defaultValue;
	}
	
	public static string GetAttributeString(XmlNode node, string name, string defaultValue = "")
	{
		if(node != null && node.Attributes[name] != null)
			return node.Attributes[name].Value;
		
		return defaultValue;
	}
	
	public static bool GetAttributeBool(XmlNode node, string name, bool defaultValue = false)
	{
		if(node != null && node.Attributes[name] != null)
			return bool.Parse(node.Attributes[name].Value);
		
		return defaultValue;
	}
	
	public static Vector2 GetAttributeVector2(XmlNode node, string name, Vector2 defaultValue = new Vector2())
	{
		if(node != null && node.Attributes[name] != null)
		{
			// The separator is the comma char taken from the literal. "1.5,2" gives (1.5, 2), and
			// any other part count returns defaultValue. float.Parse also allows spaces around
			// each part.
			string[] args = node.Attributes[name].Value.Split(","[0]);
			
			if(args.Length == 2)
				return new Vector2(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture));
			
			return defaultValue;
		}
		
		return defaultValue;
	}
	
	public static Vector3 GetAttributeVector3(XmlNode node, string name, Vector3 defaultValue = new Vector3())
	{
		if(node != null && node.Attributes[name] != null)
		{
			string[] args = node.Attributes[name].Value.Split(","[0]);
			
			if(args.Length == 3)
				return new Vector3(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture), float.Parse(args[2], CultureInfo.InvariantCulture));
			
			return defaultValue;
		}
		
		return defaultValue;
	}
	
	public static Color GetAttributeColor(XmlNode node, string name, Color defaultValue = new Color())
	{
		if(node != null && node.Attributes[name] != null)
		{
			string[] args = node.Attributes[name].Value.Split(","[0]);
			
			// Components run from 0 to 255, so "255,0,0" gives red.
			if(args.Length == 3)
				return new Color(float.Parse(args[0], CultureInfo.InvariantCulture) / 255.0f, float.Parse(args[1], CultureInfo.InvariantCulture) / 255.0f, float.Parse(args[2], CultureInfo.InvariantCulture) / 255.0f);
			else if(args.Length == 4)
				return new Color(float.Parse(args[0], CultureInfo.InvariantCulture) / 255.0f, float.Parse(args[1], CultureInfo.InvariantCulture) / 255.0f, float.Parse(args[2], CultureInfo.InvariantCulture) / 255.0f, float.Parse(args[3], CultureInfo.InvariantCulture) / 255.0f);
			
			return defaultValue;
		}
		
		return defaultValue;
	}
	
	// Child Getters
	public static int GetChildInt(XmlNode node, string name, int defaultValue = 0)
	{
		XmlNode child = null;
		
		// name is an XPath expression evaluated relative to node; only the first match is read. An
		// invalid expression throws XPathException.
		if(node != null && (child = node.SelectSingleNode(name)) != null)
			return int.Parse(child.InnerText);
		
		return defaultValue;
	}
	
	public static float GetChildFloat(XmlNode node, string name, float defaultValue = 0.0f)
	{
		XmlNode child = null;
		
		if(node != null && (child = node.SelectSingleNode(name)) != null)
			return float.Parse(child.InnerText, CultureInfo.InvariantCulture);
		
		return defaultValue;
	}
	
	public static string GetChildString(XmlNode node, string name, string defaultValue = "")
	{
		XmlNode child = null;
		
		if(node != null && (child = node.SelectSingleNode(name)) != null)
			return child.InnerText;
		
		return defaultValue;
	}
	
	public static bool GetChildBool(XmlNode node, string name, bool defaultValue = false)
	{
		XmlNode child = null;
		if(node != null && (child = node.SelectSingleNode(name)) != null)
			return bool.Parse(child.InnerText);
		
		return defaultValue;
	}
	
	public static Vector2 GetChildVector2(XmlNode node, string name, Vector2 defaultValue = new Vector2())
	{
		XmlNode child = null;
		if(node != null && (child = node.SelectSingleNode(name)) != null)
		{
			// The child's text uses the same comma format as the attribute readers, so "3,4" gives
			// (3, 4); a wrong part count returns defaultValue.
			string[] args = child.InnerText.Split(","[0]);
			
			if(args.Length == 2)
				return new Vector2(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture));
		
			return defaultValue;
		}
		
		return defaultValue;
	}
	
	public static Vector3 GetChildVector3(XmlNode node, string name, Vector3 defaultValue = new Vector3())
	{
		XmlNode child = null;
		
		if(node != null && (child = node.SelectSingleNode(name)) != null)
		{
			string[] args = child.InnerText.Split(","[0]);
			
			if(args.Length == 3)
				return new Vector3(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture), float.Parse(args[2], CultureInfo.InvariantCulture));
			
			return defaultValue;
		}
		
		return defaultValue;
	}
	
	public static Color GetChildColor(XmlNode node, string name, Color defaultValue = new Color())
	{
		XmlNode child = null;
		
		if(node != null && (child = node.SelectSingleNode(name)) != null)
		{
			string[] args = child.InnerText.Split(","[0]);
			
			// Parts are scaled from 0 to 255, as in GetAttributeColor; three parts give an opaque
			// color.
			if(args.Length == 3)
				return new Color(float.Parse(args[0], CultureInfo.InvariantCulture) / 255.0f, float.Parse(args[1], CultureInfo.InvariantCulture) / 255.0f, float.Parse(args[2], CultureInfo.InvariantCulture) / 255.0f);
			else if(args.Length == 4)
				return new Color(float.Parse(args[0], CultureInfo.InvariantCulture) / 255.0f, float.Parse(args[1], CultureInfo.InvariantCulture) / 255.0f, float.Parse(args[2], CultureInfo.InvariantCulture) / 255.0f, float.Parse(args[3], CultureInfo.InvariantCulture) / 255.0f);
			
			return defaultValue;
		}
		
		return defaultValue;
	}
}
