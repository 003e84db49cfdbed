/*
 * Links each listed transmitter as a grouped neighbor, regardless of distance.
 */
using UnityEngine;

public class Transmitter : GameElement
{
	public Transmitter[] m_connectedTransmitters;
	
	public override void Awake ()
	{
		base.Awake ();

		foreach (Transmitter transmitter in m_connectedTransmitters)
		{
			m_groupedNodes.Add (transmitter);
		}
	}
}
