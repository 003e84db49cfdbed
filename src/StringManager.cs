/*
 * Singleton lookup of display strings by id, held in a static dictionary that Load fills from an
 * XML TextAsset under Resources. Each child of the root element needs both id and text attributes,
 * and other children are skipped. GetString returns null before any Load and for unknown ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public sealed class StringManager
{
	private static readonly StringManager m_instance = new StringManager();
	
	private static Dictionary<string, string> m_strings;
	
	private StringManager(){}
	public static StringManager Instance { get {return m_instance;} }
	public string GetString(string id)
	{
		if(m_strings == null || !m_strings.ContainsKey(id))
			return null;
		
		return m_strings[id];
	}
	
	public void Load(string path, bool append = true)
	{
		if(m_strings == null)
			m_strings = new Dictionary<string, string>();
		
		// With append true, files merge and a repeated id keeps the last text loaded; with false,
		// earlier strings are dropped first.
		if(!append)
			m_strings.Clear();
		
		// If no TextAsset exists at path, the cast gives null and dataAsset.text throws
		// NullReferenceException.
		TextAsset dataAsset = (TextAsset) Resources.Load(path, typeof(TextAsset));
		
		XmlDocument xmlDocument = new XmlDocument();
		// With no resolver, the parser fetches no external DTDs or entities.
		xmlDocument.XmlResolver = null;
		xmlDocument.Load(new StringReader(dataAsset.text));
		
		foreach(XmlNode node in xmlDocument.DocumentElement.ChildNodes)
		{
			if(node == null || node.Attributes == null || node.Attributes["id"] == null || node.Attributes["text"] == null)
				continue;
			
			// A literal backslash-n in the attribute becomes a real line break.
			m_strings[node.Attributes["id"].Value] = node.Attributes["text"].Value.Replace("\\n", "\n");
		}
	}
}
