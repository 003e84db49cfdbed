using UnityEngine;

public class StoreManagerLoader : MonoBehaviour
{
	// Use this for initialization
	public void Awake ()
	{
		// Adds the Android store component to this object at Awake regardless of platform.
		gameObject.AddComponent(typeof(StoreManagerAndroid));
	}

	// Use this for initialization
	public void Start ()
	{
	}
	
	public void OnEnable()
	{
	}
	
	public void OnDisable()
	{
	}
	
	// Update is called once per frame
	public void Update ()
	{
	}
}
