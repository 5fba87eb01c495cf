/*
 * Invokes each handler of a delegate separately inside a synchronized context, so calls are
 * serialized. An exception from one handler is swallowed so the other handlers still run, and the
 * null lease keeps this remoted object alive.
 */
using System;
using System.Runtime.Remoting.Contexts;

[Synchronization]
internal class EventDispatcher : ContextBoundObject
{
	public void AsyncRaiseEvent(object param)
	{
		if (param != null)
		{
			int index;
			// Expects an object[] of {Delegate, object[] args}; any other shape is ignored.
			if (param is object[] array && 2 == array.Length)
			{
				object[] args = array[1] as object[];
				if (array[0] is Delegate del && args != null)
				{
					Delegate[] invocationList = del.GetInvocationList();
					index = 0;
					while (index < invocationList.Length)
					{
						try
						{
							invocationList[index].DynamicInvoke(args);
						}
						catch (Exception)
						{
						}
						index++;
					}
				}
			}
		}
	}

	public override object InitializeLifetimeService()
	{
		return null;
	}
}
