/*
 * Tracks player stamina, which regenerates one point per "stamina_minute" minutes and is capped at
 * the "max_stamina" server value. A reserved amount shows as already spent until
 * SubmitReserveStamina deducts it.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class PlayerStatus : IDeserializationCallback
{
	/// <summary>
	/// Not serialized, so it comes back as 0 after deserialization.
	/// </summary>
	[NonSerialized]
	private int _reserve_stamina = 0;
	public int reserve_stamina{
		set{_reserve_stamina = value;}
		get{return _reserve_stamina;}
	}
	private int _stamina = 0;

	DateTime last_add_stamina_time = DateTime.Now;

	public PlayerStatus ()
	{
		Debug.Log("PlayerStatus: New");
		_stamina = max_stamina;
		ResetStaminaTime();
		Init();
	}
	
	void IDeserializationCallback.OnDeserialization (object sender)
	{
		Init();
	}

	public int stamina{
		get{ return _stamina - _reserve_stamina; }
	}
	public int max_stamina{
		get{
			return ServerValue.GetInt("max_stamina");
		}
	}
	/// <summary>
	/// Reserve beyond the stored stamina; for example, 8 reserved with 5 stored gives 3.
	/// </summary>
	public int over_stamina{
		get{ 
			if(0 < reserve_stamina - _stamina)
				return reserve_stamina - _stamina;
			return 0;
		}
	}
	/// <summary>
	/// Clears any reserve, then clamps stored stamina to the maximum.
	/// </summary>
	public void AddStamina(int plus_stamina){
		reserve_stamina = 0;
		_stamina += plus_stamina;
		if(max_stamina < _stamina)
		 	_stamina = max_stamina;
	}
	public void ResetStaminaTime(){
		last_add_stamina_time = DateTime.Now;
		Debug.Log("ResetStaminaTime:"+last_add_stamina_time);
	}
	/// <summary>
	/// Adds one point per whole interval and moves the timestamp forward by exactly those
	/// intervals, so leftover minutes carry over. The return value is the minutes until the next
	/// point. With stamina_minute 5 and 12 minutes elapsed, 2 points are added, the time moves 10
	/// minutes and the method returns 3.
	/// </summary>
	public int CheckStaminaTime(){
		TimeSpan ts = DateTime.Now - last_add_stamina_time;
		int add_stamina = (int)ts.TotalMinutes / ServerValue.GetInt("stamina_minute");
		if(0 < add_stamina){
			AddStamina(add_stamina);
			ts = new TimeSpan(0, add_stamina * ServerValue.GetInt("stamina_minute"), 0);
			last_add_stamina_time += ts;
			Debug.Log("CheckStaminaTime:"+last_add_stamina_time+", "+add_stamina);
		}
		ts = DateTime.Now - last_add_stamina_time;
		return ServerValue.GetInt("stamina_minute") - (int)ts.TotalMinutes;
	}
	public void AllCureStamina(){
		AddStamina(max_stamina);
		ResetStaminaTime();
	}

	void Init(){
	}
	/// <summary>
	/// Returns how far the reserve exceeded stored stamina, and floors stamina at 0 after
	/// deducting.
	/// </summary>
	public int SubmitReserveStamina(){
		int plus_time = over_stamina;
		_stamina -= reserve_stamina;
		if(_stamina < 0)
			_stamina = 0;
		reserve_stamina = 0;
		return plus_time;
	}

}
