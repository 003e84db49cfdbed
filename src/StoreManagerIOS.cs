/*
 * Subclass that adds no members, so all its behaviour comes from StoreManagerBase unchanged.
 */
using UnityEngine;

public class StoreManagerIOS : StoreManagerBase
{	
}
