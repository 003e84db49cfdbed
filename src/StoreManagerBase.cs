/*
 * Base store manager that moves a State value through refreshing and purchasing and reports
 * results through EventManager. Refresh jumps straight to READY and raises the refresh event at
 * once. Purchase(int) enters PURCHASING through SetState, which zeroes m_timer. Update then raises
 * the transaction-complete event once that timer passes TIME_FOR_CALLBACK_SIMULATION seconds.
 * Lookups by index go through m_productKeys, which ManualStart replaces before refreshing.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreManagerBase : MonoBehaviour
{
	public enum State
	{
		NOT_READY,
		READY,
		REFRESHING,
		PURCHASING,
		NOT_SUPPORTED
	}
	
	protected const float	TIME_FOR_CALLBACK_SIMULATION = 2.0f;
	
	protected Dictionary<string, StoreProduct> 	m_productsInfoDictionary = new Dictionary<string, StoreProduct>();
	protected List<string> 						m_productKeys;
	
	protected State 							m_state;
	protected float								m_timer;
	
	protected string							m_productBeingPurchased;
	
	public State state{ get{ return m_state; }}
	
	public virtual void Awake()
	{
		if(m_productKeys == null)
			m_productKeys = new List<string>();
	}
	
	public virtual void Start()
	{
		
	}
	
	public virtual void ManualStart(List<string> productKeys)
	{
		m_productKeys = productKeys;
		Refresh();
	}
	
	public virtual void OnEnable()
	{
		
	}
	
	public virtual void OnDisable()
	{
		
	}
	
	public virtual void Update()
	{
		// m_timer grows every frame in every state. Only SetState zeroes it, so Refresh, which
		// writes m_state directly, does not restart the wait.
		m_timer += Time.deltaTime;
		
		switch(m_state)
		{
			case State.REFRESHING:
			{
				// After more than 2 seconds in this state it returns to READY before the event
				// fires, so handlers already see a ready store.
				if(m_timer > TIME_FOR_CALLBACK_SIMULATION)
				{
					m_state = State.READY;
					EventManager.RaiseOnStoreRefresh(true, string.Empty);
				}
				break;
			}
			case State.PURCHASING:
			{
				if(m_timer > TIME_FOR_CALLBACK_SIMULATION)
				{
					m_state = State.READY;
					EventManager.RaiseOnStoreItemTransactionComplete(m_productBeingPurchased, "?", 0, "?", "?", true, string.Empty); 
				}
				break;
			}
		}
	}
	
	protected void SetState(State state)
	{
		m_state = state;
		m_timer = 0.0f;
		
		switch(m_state)
		{
			case State.REFRESHING: { break; }
			case State.PURCHASING: { break; }
			case State.NOT_READY: { break; }
			case State.READY: { break; }
		}
	}
	
	public virtual bool CanMakePayments()
	{
		return true;
	}
	
	public virtual void Refresh()
	{
		m_state = State.READY;
		EventManager.RaiseOnStoreRefresh(true, string.Empty);
	}
	
	public virtual StoreProduct GetProduct(string productIdentifier)
	{
		return new StoreProduct {title = "test", price = "1337", amount = 1};
	}
	
	public virtual StoreProduct GetProduct(int index)
	{
		// An index outside m_productKeys throws ArgumentOutOfRangeException; a valid key is passed
		// on to the string overload.
		return GetProduct(m_productKeys[index]);
	}
	
	public virtual bool Purchase(string productIdentifier)
	{
		Debug.Log ("successfull purchase");
		// Each lookup uses the dictionary indexer, which throws KeyNotFoundException if
		// productIdentifier was never added to m_productsInfoDictionary.
		string description = StringManager.Instance.GetString(m_productsInfoDictionary[productIdentifier].description); 
		m_state = State.READY;
		string price = m_productsInfoDictionary[productIdentifier].price;
		string currencyCode = m_productsInfoDictionary[productIdentifier].currencyCode;
		return true;
	}
	
	public virtual bool Purchase(int index)
	{
		// SetState zeroes m_timer, so Update reports completion a little over 2 seconds after this
		// call.
		SetState(State.PURCHASING);
		return true;
	}
}
