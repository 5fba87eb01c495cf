using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer.TpiNet
{
	/// <summary>
	/// This class implements the LA stub interface IStatusMessages which
	/// is used by external VCs and world builders to post messages to the
	/// Zalrotor.LogicAnalyzer.SetupWindow.
	/// </summary>
	[ComVisible(false)]
	internal class LAStatusMessageManager : IStatusMessages, IDisposable
	{
		//==============================================================
		// Member Data
		//==============================================================

		/// <summary>
		/// Pointer to unmanaged instrument
		/// </summary>
		private unsafe CjmInstrument* m_pInstrument;

		/// <summary>
		/// Messages created but not yet shown
		/// </summary>
		private List<StatusMessage> m_pCreatedMessages;

		/// <summary>
		/// Messages currently shown, ordered by priority
		/// </summary>
		private List<StatusMessage> m_pShownMessages;

		//==============================================================
		// Construction
		//==============================================================
		
		/// <summary>
		/// Construction
		/// </summary>
		public unsafe LAStatusMessageManager(CjmInstrument* pInst)
		{
			m_pInstrument = pInst;
			m_pCreatedMessages = new List<StatusMessage>();
			m_pShownMessages = new List<StatusMessage>();
		}

		//==============================================================
		// Destructor
		//==============================================================

		/// <summary>
		/// Cleanup our dictionaries and collections
		/// </summary>
		private void CleanUp()
		{
			// List<T> does not implement IDisposable, so only the nulling takes effect. After
			// CleanUp, any further IStatusMessages call dereferences a null list and throws
			// NullReferenceException.
			if (m_pCreatedMessages != null)
			{
				IDisposable pDisposable = m_pCreatedMessages as IDisposable;
				if (pDisposable != null)
				{
					pDisposable.Dispose();
				}
				m_pCreatedMessages = null;
			}
			if (m_pShownMessages != null)
			{
				IDisposable pDisposable = m_pShownMessages as IDisposable;
				if (pDisposable != null)
				{
					pDisposable.Dispose();
				}
				m_pShownMessages = null;
			}
		}

		//==============================================================
		// Implement IStatusMessages
		//==============================================================

		/// <summary>
		/// Convenience method to display the supplied message and have the
		/// end-user OK it when they are ready.
		/// </summary>
		/// <param name="text">Message text to display</param>
		/// <returns>Message GUID; identify for any future operations</returns>
		public virtual Guid PostInformationMessage(string text)
		{
			// The button must be added before ShowMessage, because AddButton ignores messages that
			// are already shown.
			Guid msgID = CreateMessage(MessageTypeValue.Info, text);
			AddAckButton(msgID);
			ShowMessage(msgID);

			return msgID;
		}

		/// <summary>
		/// Create a new uninitialized message
		/// </summary>
		/// <param name="type">informational type of message</param>
		/// <param name="text">Message text to display</param>
		/// <returns>Message GUID; identify for any future operations</returns>
		public virtual Guid CreateMessage(MessageTypeValue type, string text)
		{
			StatusMessage msg = new StatusMessage(type, text);
			// Each message gets its own GUID from StatusMessage. The manager does not check for
			// duplicates.
			m_pCreatedMessages.Add(msg);
			return msg.MessageID;
		}

		/// <summary>
		/// Create a new uninitialized message
		/// </summary>
		/// <returns>Message GUID; identify for any future operations</returns>
		public virtual Guid CreateMessage()
		{
			StatusMessage msg = new StatusMessage();
			m_pCreatedMessages.Add(msg);
			return msg.MessageID;
		}

		/// <summary>
		/// Set the type of a message
		/// </summary>
		/// <param name="msgID">Message GUID; identify for any future operations</param>
		/// <param name="type">informational type of message</param>
		public virtual void MessageType(Guid msgID, MessageTypeValue type)
		{
			// An unknown or already removed ID is silently ignored, here and in the other setters.
			StatusMessage msg = FindMessage(msgID);
			if (msg != null)
			{
				msg.MessageType = type;
			}
		}

		/// <summary>
		/// Get the type of a message
		/// </summary>
		/// <param name="msgID">Message GUID; identify for any future operations</param>
		/// <returns>informational type of message</returns>
		public virtual MessageTypeValue MessageType(Guid msgID)
		{
			StatusMessage msg = FindMessage(msgID);
			if (msg != null)
			{
				return msg.MessageType;
			}
			// An unknown ID returns Info, which cannot be told apart from a real Info message.
			return MessageTypeValue.Info;
		}

		/// <summary>
		/// Set the text for a message
		/// </summary>
		/// <param name="msgID">Message GUID; identify for any future operations</param>
		/// <param name="text">Message text to display</param>
		public virtual void MessageText(Guid msgID, string text)
		{
			StatusMessage msg = FindMessage(msgID);
			if (msg != null)
			{
				msg.Message = text;
			}
		}

		/// <summary>
		/// Get the text for a message
		/// </summary>
		/// <param name="msgID">Message GUID; identify for any future operations</param>
		/// <returns>Current text displayed or value to display</returns>
		public virtual string MessageText(Guid msgID)
		{
			StatusMessage msg = FindMessage(msgID);
			if (msg != null)
			{
				return msg.Message;
			}
			// An unknown ID returns an empty string.
			return String.Empty;
		}
		
		/// <summary>
		/// Convenience method to add a button with text = HelpOk.OK
		/// </summary>
		/// <param name="msgID">Message GUID; identify for any future operations</param>
		public virtual void AddAckButton(Guid msgID)
		{
			AddButton(msgID, Borg_Config.MessagesRo.Labels.SetupStatusAckBtn_LBL, null);
		}

		/// <summary>
		/// Add a button to the message (allow custom actions)
		/// </summary>
		/// <param name="msgID">Message GUID; identify for any future operations</param>
		/// <param name="text">Button text to display</param>
		/// <param name="callback">Delegate for WindowServer to startup to perform the action</param>
		public virtual void AddButton(Guid msgID, string text, StatusMsgActionCallbackDelegate callback)
		{
			// This finds nothing once the message is shown, so the call then does nothing.
			StatusMessage msg = FindCreatedMessage(msgID);
			if (msg != null)
			{
				StatusMessageAction newAction = new StatusMessageAction();
				newAction.Text = text;
				newAction.ActionCallback = callback;
				msg.Actions.Add(newAction);
			}
		}

		/// <summary>
		/// Add a progress bar to the message
		/// </summary>
		/// <param name="msgID">Message GUID; identify for any future operations</param>
		/// <param name="callback">Delegate for WindowServer to startup to perform the action"</param>
		public virtual void AddProgressBar(Guid msgID, ProgressBarCallbackDelegate callback)
		{
			StatusMessage msg = FindCreatedMessage(msgID);
			if (msg != null)
			{
				msg.ShowProgressBar = true;
				msg.ProgressBarCallback = callback;
			}

		}
		
		/// <summary>
		/// Show this message (position in list based on message type)
		/// </summary>
		/// <param name="msgID">Message GUID; identify for any future operations</param>
		public virtual void ShowMessage(Guid msgID)
		{
			StatusMessage msg = FindCreatedMessage(msgID);
			if (msg != null)
			{
				// The message moves from the created list to the shown list, so it is always in
				// exactly one of them. AddButton and AddProgressBar only search the created list,
				// so buttons and progress bars must be added before ShowMessage.
				m_pCreatedMessages.Remove(msg);
				int max = m_pShownMessages.Count;
				int i = 0;
				for (; i < max; ++i)
				{
					// The message is inserted before the first shown message whose type value is
					// less than or equal to its own. Higher type values sit at the top, and among
					// equal types the newest goes first. Example: shown types [2,1,1] plus a new 1
					// gives [2,1new,1,1].
					if (msg.MessageType >= m_pShownMessages[i].MessageType)
						break;
				}
				m_pShownMessages.Insert(i, msg);

				// The delegate is copied to a local so an unsubscribe between the null check and
				// the call cannot null it.
				EventHandler handler = ShownMessagesChanged;
				if (handler != null)
				{
					handler(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Remove a message from tree node
		/// </summary>
		/// <param name="msgID">Message GUID to remove</param>
		public virtual void RemoveMessage(Guid msgID)
		{
			// Removing a message that was never shown raises no ShownMessagesChanged event; only
			// removal from the shown list does.
			StatusMessage msg = FindCreatedMessage(msgID);
			if (msg != null)
			{
				m_pCreatedMessages.Remove(msg);
			}
			else
			{
				msg = FindShownMessage(msgID);
				if (msg != null)
				{
					m_pShownMessages.Remove(msg);
					EventHandler handler = ShownMessagesChanged;
					if (handler != null)
					{
						handler(this, new EventArgs());
					}
				}
			}
		}
		
		/// <summary>
		/// Query predicate if this message is being shown
		/// </summary>
		/// <param name="msgID">Message GUID; identify for any future operations</param>
		/// <returns>true if this message is being currently shown</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsMessageShown(Guid msgID)
		{
			// This is true only while the message is in the shown list; created-but-unshown
			// messages give false.
			return FindShownMessage(msgID) != null ? true : false;
		}

		/// <summary>
		/// the message at the top of the priority stack
		/// </summary>
		public virtual StatusMessage TopShownMessage
		{
			get
			{
				// Index 0 is the highest-priority message, because ShowMessage keeps the list
				// ordered. An empty list gives null.
				if (m_pShownMessages.Count > 0)
				{
					return m_pShownMessages[0];
				}
				return null;
			}
		}

		/// <summary>
		/// This event signals the client the shown list was changed (therefore,
		/// the client might want to check the top priority message).
		/// </summary>
		public virtual event EventHandler ShownMessagesChanged;

		//==============================================================
		// Member Methods
		//==============================================================

		// try to find the msg either in the created msg collection or
		// shown msg collection
		private StatusMessage FindMessage(Guid msgID)
		{
			StatusMessage msg = FindCreatedMessage(msgID);
			// The created list is searched first. Since a message is only ever in one list, the
			// order does not change the result.
			return msg != null ? msg : FindShownMessage(msgID);
		}

		// look for given message in the created message list
		private StatusMessage FindCreatedMessage(Guid msgID)
		{
			foreach (StatusMessage temp in m_pCreatedMessages)
			{
				// Null entries are skipped rather than dereferenced.
				if (temp != null && temp.MessageID == msgID)
				{
					return temp;
				}
			}
			return null;
		}

		// look for given message in the shown message list
		private StatusMessage FindShownMessage(Guid msgID)
		{
			foreach (StatusMessage temp in m_pShownMessages)
			{
				if (temp != null && temp.MessageID == msgID)
				{
					return temp;
				}
			}
			return null;
		}

		//==============================================================
		// Dispose/Finalize Pattern
		//===============================================================

		/// <summary>
		/// This method is called when disposal is explicitly or implicitly (by garbage
		/// collector) requested.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDestruct)
		{
			// If disposal is explicitly requested, then GC.SuppressFinalize(this) is called to
			// prevent finalization.
			if (bDestruct)
			{
				CleanUp();	// atexit. tell my children to do something before I destroy them.
			}
			else
			{
				// This code never runs because this class does not own an unmanaged resource.

				// If clean up is occuring through finalization...we don't need to clean up
				// our C# pointers because the garbage collector will.
			}
		}
    
		/// <summary>
		/// This method is called to explicitly dispose of this object.
		/// </summary>
		/// <remarks>
		/// This method gets called by VC++ and C# clients because they have a common ICLR_IDisposable
		/// interface.  The VC++ client automatically calls it because of the stack semantic.  The
		/// C# client needs to explicitly call it in a using block.
		/// </remarks>
		/// 
		public void Dispose()
		{
			// Dispose(true) clears both lists, so this object must not be used afterwards.
			Dispose(true);

			// no destructor is needed by garbage collector since dispose is called.
			GC.SuppressFinalize(this);
		}
	}
}
