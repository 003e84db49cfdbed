/*
 * Static helpers: name search under a transform, a point-inside-collider test, and a mailto
 * launcher. There are also number extraction from product descriptions or arbitrary strings, and a
 * UTF-8 Base64 round trip.
 */
using System;
using UnityEngine;

public class Utils
{
	//Used to find child transforms by name.
	public static Transform FindTransform(Transform root, string name, bool ignoreCase = false)
	{
		// The root is matched case-sensitively even when ignoreCase is true. It is also matched
		// again in the loop, since GetComponentsInChildren includes the object itself.
		if (root.name == name) {
			return (root);
		}
		
		// By default this skips inactive children; the first match in the returned order wins, and
		// null means none matched.
		Transform[] childTransforms= root.GetComponentsInChildren<Transform>();
		foreach(Transform transf in childTransforms)
		{
			if(ignoreCase)
			{
				if(transf.name.ToLower() == name.ToLower())
				{
					return transf;
				}
			}
			else
			{
				if(transf.name == name)
				{
					return transf;
				}
			}
		}
		return null;
	}
	
	//Used to find child Gameobjects by name
	public static GameObject FindGameObject(Transform root, string name, bool ignoreCase = false)
	{
		Transform trans = FindTransform(root, name, ignoreCase);
		return trans == null ? null : trans.gameObject;
	}
	
	public static bool IsPointInCollider(Vector3 point, Collider collider)
	{
		// The bounds test rejects far points cheaply before the raycast.
		if(!collider.bounds.Contains(point))
			return false;
		
		RaycastHit hit;
		Vector3 dist = collider.bounds.center - point;
		Ray ray = new Ray(point, dist);
		// The ray runs from the point toward the bounds center. Hitting the collider surface
		// before reaching the center means the point is outside, so no hit counts as inside.
		return !collider.Raycast(ray, out hit, dist.magnitude);
	}

	public static void SendEmail(string to, string subject, string body)
	{
		// EscapeURL encodes spaces as '+', which is turned into %20 here, so "Hi there" becomes
		// "Hi%20there".
		Application.OpenURL("mailto:" + to + "?" + "subject=" + WWW.EscapeURL(subject).Replace("+", "%20") + "&" + "body=" + WWW.EscapeURL(body).Replace("+", "%20"));
	}

	/// <summary>
	/// Gets the coins amount from product's description.
	/// </summary>
	/// <param name="desc">Desc. - product description</param>
	public static int ExstractCoinsAmountFromProdcutDescription(string desc)
	{
		int amount;
		try
		{
			// Drops 13 leading and 6 trailing characters. A description shorter than 19 characters
			// throws and gives -1, and text that is not a number gives 0 through TryParse.
			int.TryParse(desc.Substring(13, desc.Length - 19), out amount);
		}
		catch 
		{
			amount = -1; 
		}
		return amount;
	}
	
	/// <summary>
	/// Gets the item amount from product's description.
	/// </summary>
	/// <param name="desc">Desc. - product description</param>
	public static int ExtractItemAmountFromProductDescription(string desc)
	{
		int amount = -1;
		try
		{
			// Takes the text between the first and second spaces, so "Pack 50 coins" gives start
			// 4, end 2 and the value 50. With fewer than two spaces, Substring throws and the
			// result is -1.
			int start = desc.IndexOf(' ');
			int end = desc.Substring(start + 1).IndexOf(' ');
			int.TryParse(desc.Substring(start + 1, end), out amount);
		}
		catch 
		{
			Debug.Log("ExtractItemAmountFromProductDescription - could not parse string");
			amount = -1; 
		}
		return amount;
	}
	
	public static string EncodeToBase64(string decoded)
	{
		// UTF-8 bytes then Base64. DecodeFromBase64 reverses this exactly, and it throws
		// FormatException on text that is not valid Base64.
		var bytes = System.Text.Encoding.UTF8.GetBytes(decoded);
        var encoded = System.Convert.ToBase64String(bytes);
        return encoded;
	}
	
	public static string DecodeFromBase64(string encoded)
	{
		var bytes = System.Convert.FromBase64String(encoded);
        var decoded = System.Text.Encoding.UTF8.GetString(bytes);
        return decoded;
	}
	
	public static int GetIntFromString(string input)
	{
		try
		{
			string output = string.Empty;
			
			// Keeps only the digits and drops signs, so "a1b-2" gives 12. No digits leaves an
			// empty string, whose FormatException returns 0; too many digits throw
			// OverflowException, which is not caught.
			foreach(char c in input)
			{
				if(c >= '0' && c <='9')
				{
					output += c;
				}
			}
			
			return Convert.ToInt32(output);
		}
		catch(FormatException ex)
		{
			if(Game.DEBUG)
				Debug.Log(ex);
			
			return 0;
		}
	}
}
