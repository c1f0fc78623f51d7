using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs the delegate on its own worker thread as soon as it is made. Callers poll alive from a
/// coroutine until the work is done.
/// </summary>
public class RunThread
{
	private volatile bool _alive = true;

	public bool alive
	{
		get { return this._alive; }
	}

	public RunThread(ThreadStart func)
	{
		Thread thread = new Thread(delegate()
		{
			try
			{
				func();
			}
			catch (Exception e)
			{
				// As in the player, an error on a worker thread is logged and does not end the app.
				Debug.Log(e);
			}
			finally
			{
				this._alive = false;
			}
		});
		thread.Start();
	}
}
