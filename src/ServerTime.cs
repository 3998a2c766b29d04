/*
 * Estimates the offset between server time and the local UTC clock, as a lazily created singleton.
 * GetServerTime times one request and stores server time minus local time plus half the round
 * trip; Now adds that offset to the current UTC time and returns plain local UTC until a response
 * with code 200 arrives.
 */
using UnityEngine;
using System;
using Cards;
using Cards.Networking;
using UniRx;

public class ServerTime
{
	#region PROPERTIES

	private static ServerTime instance = null;

	#endregion
	#region PRIVATE_PROPERTIES

	TimeSpan diff = TimeSpan.Zero;
	private CompositeDisposable _compositeDisposable;
	#endregion

	#region CONSTRUCTORS

	private ServerTime()
	{
		_compositeDisposable = new CompositeDisposable();
	}
	#endregion

	#region METHODS

	public static ServerTime Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ServerTime();
			}
			return instance;
		}
	}

	public DateTime Now()
	{
		DateTime result = DateTime.UtcNow.Add(diff);
		return result;
	}

	public void GetServerTime()
	{
		DateTime start = DateTime.UtcNow;
		_compositeDisposable.Add(NetworkManager.Instance.GetServerTime().Subscribe(x =>
		{

			if (x.code == 200)
			{
				TimeSpan finish = DateTime.UtcNow.Subtract(start);

				DateTime serverTime = GameHelper.ParseDateTime(x.response);
				// Half the round trip is taken as the reply's travel time: a 400 ms trip with the
				// server 500 ms behind gives 200 ms minus 500 ms, an offset of -300 ms.
				long offset = finish.Ticks / 2;
				diff = serverTime.Subtract(DateTime.UtcNow);
				diff = diff.Add(new TimeSpan(offset));

			}

		}, e =>
			{
				Debug.Log("Can't get server time :(");
				Debug.Log(e);
				Debug.Break();
			}));
	}
	#endregion

}
