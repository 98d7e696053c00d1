using System;
using System.Collections;
using System.Windows.Forms;

namespace NorveNix
{
	public class Invoker
	{
		/// <summary>
		/// Signature for calls handed to the UI thread, taking all arguments as one array.
		/// </summary>
		public delegate void MethodCallInvoker (object [] o);

		public Invoker()
		{
		}

		public class ControlInvoker
		{
			private Control control;
			// Synchronized: worker threads enqueue while the UI thread dequeues.
			private Queue argumentInvokeList = Queue.Synchronized(new Queue());

			public ControlInvoker (Control control)
			{
				this.control = control;
			}

			/// <summary>
			/// Queues the call and runs it on the control's thread; Control.Invoke blocks the
			/// caller until it has run.
			/// </summary>
			public void Invoke (MethodCallInvoker invoker, params object [] arguments)
			{
				//Put our call on the queue.
				argumentInvokeList.Enqueue (new MethodCall (invoker, arguments));

				//Start the cross thread call.
				control.Invoke (new EventHandler (ControlInvoke));
			}

			/// <summary>
			/// Runs on the UI thread and takes calls in the order queued, one dequeue per Invoke.
			/// </summary>
			private void ControlInvoke (object sender, EventArgs e)
			{
				//Take the queued call and run it
				MethodCall method = (MethodCall)argumentInvokeList.Dequeue();
				method.invoker.Invoke (method.arguments);
			}

			private class MethodCall
			{
				public MethodCallInvoker invoker;
				public object [] arguments;

				public MethodCall (MethodCallInvoker invoker, object [] arguments)
				{
					this.invoker = invoker;
					this.arguments = arguments;
				}
			}
		}
	}
}
