namespace WorkScheduler.Base.Service
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using WorkScheduler.Base.Common;
	using WorkScheduler.Base.Common.Auxiliary;
	using WorkScheduler.Base.Interface;

	/// <summary>
	/// Typed message hub: recipients are held through weak references, so registering does not keep
	/// a recipient alive, and dead entries are pruned lazily.
	/// </summary>
	public class Messenger : IMessenger
	{
		private const string _outOfRangeTNotificationExceptionFormatString = "TNotification := {0}";
		/// <summary>
		/// After this many register or unregister calls, a full cleanup with a forced garbage
		/// collection runs.
		/// </summary>
		private const int c_CleanUpLimit = 100;

		/// <summary>Initializes a new instance of the <see cref="Messenger"/> class.</summary>
		public Messenger()
		{
		}

		private IDictionary<Type, List<ActionIdentifier>> _references = new Dictionary<Type, List<ActionIdentifier>>();
		private CriticalSection _criticalSection = new CriticalSection();
		private int _cleanUpCount;

		#region Implementation of IMessenger

		/// <summary>Registers a recipient for a type of message <typeparamref name="TNotification" />.
		/// The action parameter will be executed when a message of type <typeparamref name="TNotification" /> is sent.</summary>
		/// <typeparam name="TNotification"> Type of the message that the recipient registers for.</typeparam>
		/// <param name="recipient"> The recipient that will receive the messages.</param>
		/// <param name="action"> The action that will be executed when a message
		/// of type <typeparamref name="TNotification" /> is sent.</param>
		public void Register<TNotification>(object recipient, Action<TNotification> action)
		{
			// A null code registers the handler for sends that pass no code; sends match codes
			// exactly.
			Register(recipient, null, action);
		}

		/// <summary>Registers a recipient for a type of message <typeparamref name="TNotification" />.
		/// The action parameter will be executed when a message of type <typeparamref name="TNotification" /> is sent.</summary>
		/// <typeparam name="TNotification"> Type of the message that the recipient registers for.</typeparam>
		/// <param name="recipient"> The recipient that will receive the messages.</param>
		/// <param name="identCode"> Identification code for identification of a Register </param>
		/// <param name="action"> The action that will be executed when a message
		/// of type <typeparamref name="TNotification" /> is sent.</param>
		public void Register<TNotification>(object recipient, string identCode, Action<TNotification> action)
		{
			if (recipient == null)
			{
				throw new ArgumentNullException("recipient");
			}
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			Type type = typeof(TNotification);
			var actionIdentifier = new ActionIdentifier
			{
				Action = new WeakReferenceAction<TNotification>(recipient, action),
				IdentificationCode = identCode
			};
			using (_criticalSection.GetWriteLock())
			{
				if (!_references.ContainsKey(type))
				{
					_references.Add(type, new List<ActionIdentifier>());
				}
				_references[type].Add(actionIdentifier);
			}
			// Counted outside the lock; cleanup takes its own write lock.
			CleanUp();
		}


		/// <summary>
		/// Identification code of <typeparamref name="TNotification"/> for identification of duplicate actions.
		/// </summary>
		/// <typeparam name="TNotification"></typeparam>
		/// <returns>all ident codes</returns>
		public IEnumerable<string> GetIdentCodes<TNotification>()
		{
			// Forces a cleanup first so the codes reflect only live recipients.
			CleanUpCore();

			Type type = typeof(TNotification);
			IList<string> identCodes;
			using (_criticalSection.GetReadLock())
			{
				if (!_references.ContainsKey(type))
				{
					// Returns null, not an empty list, for a type never registered.
					return null;
				}
				identCodes = _references[type]
					.Where(ai => ai.Action.IsAlive)
					.Select(ai => ai.IdentificationCode)
					.OrderBy(ic => ic)
					.Distinct()
					.ToList();
			}
			CleanUp();

			return identCodes;
		}

		/// <summary>
		/// Sends a message to registered recipients. The message will reach all recipients that are
		/// registered for this message type using one of the Register methods.
		/// </summary>
		/// <typeparam name="TNotification">The type of message that will be sent.</typeparam>
		/// <param name="notification">The message to send to registered recipients.</param>
		public void Send<TNotification>(TNotification notification)
		{
			Send(notification, (string)null);
		}

		/// <summary>
		/// Sends a message to registered recipients. The message will reach all recipients that are
		/// registered for this message type using one of the Register methods.
		/// </summary>
		/// <typeparam name="TNotification">The type of message that will be sent.</typeparam>
		/// <param name="notification">The message to send to registered recipients.</param>
		/// <param name="identCode">Identification code of messages.</param>
		public void Send<TNotification>(TNotification notification, string identCode)
		{
			// Every send forces a garbage collection and a full prune, which costs time on each
			// call.
			CleanUpCore();

			Type messageType = typeof(TNotification);
			IList<ActionIdentifier> recipients;
			using (_criticalSection.GetReadLock())
			{
				List<ActionIdentifier> actionIdentifiers;
				if (!_references.TryGetValue(messageType, out actionIdentifiers) || actionIdentifiers.Count == 0)
				{
					// Throws when the type has no entries, unlike TrySend which returns false.
					throw new ArgumentOutOfRangeException(string.Format(_outOfRangeTNotificationExceptionFormatString, typeof(TNotification)));
				}
				// A null identCode matches only registrations made without a code, not all of
				// them.
				recipients = actionIdentifiers.Where(x => x.IdentificationCode == identCode).ToList();
				if (recipients.Count == 0)
				{
					throw new ArgumentOutOfRangeException("identCode");
				}
			}

			// Handlers run outside the lock on a copied list, so a handler may register or
			// unregister without deadlocking.
			Send(notification, recipients);
		}

		/// <summary>
		/// Sends a message to registered recipients. The message will reach all recipients that are
		/// registered for this message type using one of the Register methods.
		/// </summary>
		/// <typeparam name="TNotification">The type of message that will be sent.</typeparam>
		/// <param name="notification">The message to send to registered recipients.</param>
		public void SendAll<TNotification>(TNotification notification)
		{
			CleanUpCore();

			Type messageType = typeof(TNotification);
			List<ActionIdentifier> recipients;
			using (_criticalSection.GetReadLock())
			{
				if (!_references.TryGetValue(messageType, out recipients) || recipients.Count == 0)
				{
					throw new ArgumentOutOfRangeException(string.Format(_outOfRangeTNotificationExceptionFormatString, typeof(TNotification)));
				}
				// Copied under the lock because the shared list may change once the lock is
				// released.
				recipients = recipients.ToList();
			}

			Send(notification, recipients);
		}

		/// <summary>
		/// Sends a message to registered recipients. The message will reach all recipients that are
		/// registered for this message type using one of the Register methods.
		/// </summary>
		/// <typeparam name="TNotification">The type of message that will be sent.</typeparam>
		/// <param name="notification">The message to send to registered recipients.</param>
		/// <returns>
		/// `true`, if recipients exists, otherwise `false`.
		/// </returns>
		public bool TrySend<TNotification>(TNotification notification)
		{
			return TrySend(notification, (string)null);
		}

		/// <summary>
		/// Sends a message to registered recipients. The message will reach all recipients that are
		/// registered for this message type using one of the Register methods.
		/// </summary>
		/// <typeparam name="TNotification">The type of message that will be sent.</typeparam>
		/// <param name="notification">The message to send to registered recipients.</param>
		/// <param name="identCode">Identification code of messages.</param>
		/// <returns>
		/// `true`, if recipients exists, otherwise `false`.
		/// </returns>
		public bool TrySend<TNotification>(TNotification notification, string identCode)
		{
			CleanUpCore();

			Type messageType = typeof(TNotification);
			IList<ActionIdentifier> recipients = null;
			using (_criticalSection.GetReadLock())
			{
				List<ActionIdentifier> actionIdentifiers;
				if (_references.TryGetValue(messageType, out actionIdentifiers))
				{
					recipients = actionIdentifiers.Where(x => x.IdentificationCode == identCode).ToList();
				}
			}

			if (recipients == null || recipients.Count == 0)
			{
				return false;
			}

			Send(notification, recipients);
			return true;
		}

		/// <summary>
		/// Sends a message to registered recipients. The message will reach all recipients that are
		/// registered for this message type using one of the Register methods.
		/// </summary>
		/// <typeparam name="TNotification">The type of message that will be sent.</typeparam>
		/// <param name="notification">The message to send to registered recipients.</param>
		/// <returns>
		/// `true`, if recipients exists, otherwise `false`.
		/// </returns>
		public bool TrySendAll<TNotification>(TNotification notification)
		{
			CleanUpCore();

			Type messageType = typeof(TNotification);
			IList<ActionIdentifier> recipients = null;
			using (_criticalSection.GetReadLock())
			{
				List<ActionIdentifier> actionIdentifiers;
				if (_references.TryGetValue(messageType, out actionIdentifiers))
				{
					recipients = actionIdentifiers.ToList();
				}
			}

			if (recipients == null || recipients.Count == 0)
			{
				return false;
			}

			Send(notification, recipients);
			return true;
		}

		/// <summary>
		/// Unregisters a message recipient for a given type of messages only. After this method
		/// is executed, the recipient will not receive any messages of type
		/// <typeparamref name="TNotification" />.
		/// The method should be called when the container for the
		/// recipient is cleaned up or collected, e.g. in the Dispose method of the container.
		/// </summary>
		/// <typeparam name="TNotification"> Type of the messages that the recipient wants to unregister from.</typeparam>
		/// <param name="recipient">The recipient that must be unregistered.</param>
		public void Unregister<TNotification>(object recipient)
		{
			Unregister<TNotification>(recipient, (string)null);
		}

		/// <summary>
		/// Unregisters a message recipient for a given type of messages only. After this method
		/// is executed, the recipient will not receive any messages of type
		/// <typeparamref name="TNotification" />.
		/// The method should be called when the container for the
		/// recipient is cleaned up or collected, e.g. in the Dispose method of the container.
		/// </summary>
		/// <typeparam name="TNotification"> Type of the messages that the recipient wants to unregister from.</typeparam>
		/// <param name="recipient">The recipient that must be unregistered.</param>
		/// <param name="identCode">Identification code of messages.</param>
		public void Unregister<TNotification>(object recipient, string identCode)
		{
			if (recipient == null)
			{
				throw new ArgumentNullException("recipient");
			}

			Type type = typeof(TNotification);
			using (_criticalSection.GetWriteLock())
			{
				// A type never registered has nothing to unregister.
				foreach (ActionIdentifier message in _references.TryGetValue(type, out var messages) ? messages : [])
				{
					if (message.Action.IsAlive)
					{
						if (recipient.Equals(message.Action.Target.Target))
						{
							// An empty or null code unloads every registration of this recipient,
							// whatever its code.
							if (String.IsNullOrEmpty(identCode) || message.IdentificationCode == identCode)
							{
								// Unloaded entries stay in the list until a later cleanup removes
								// them as no longer alive.
								message.Action.Unload();
							}
						}
					}
				}
			}
			CleanUp();
		}

		/// <summary>
		/// Unregisters a message recipient for all message types.
		/// After this method is executed, the recipient will not receive any messages anymore.
		/// The method should be called when the container for the
		/// recipient is cleaned up or collected, e.g. in the Dispose method of the container.
		/// </summary>
		/// <param name="recipient">The recipient that must be unregistered.</param>
		public void Unregister(object recipient)
		{
			Unregister(recipient, (string)null);
		}

		/// <summary>
		/// Unregisters a message recipient for all message types.
		/// After this method is executed, the recipient will not receive any messages anymore.
		/// The method should be called when the container for the
		/// recipient is cleaned up or collected, e.g. in the Dispose method of the container.
		/// </summary>
		/// <param name="recipient">The recipient that must be unregistered.</param>
		/// <param name="identCode">Identification code of messages.</param>
		public void Unregister(object recipient, string identCode)
		{
			if (recipient == null)
			{
				throw new ArgumentNullException("recipient");
			}

			using (_criticalSection.GetWriteLock())
			{
				// Entries are only unloaded, not removed, so the lists are not changed during the
				// enumeration.
				foreach (Type type in _references.Keys)
				{
					foreach (ActionIdentifier message in _references[type])
					{
						if (message.Action.IsAlive)
						{
							if (recipient.Equals(message.Action.Target.Target))
							{
								if (String.IsNullOrEmpty(identCode) || message.IdentificationCode == identCode)
								{
									message.Action.Unload();
								}
							}
						}
					}
				}
			}
			CleanUp();
		}


		/// <summary>
		/// Unregisters all recipients of messages of type <typeparamref name="TNotification" />.
		/// </summary>
		/// <typeparam name="TNotification"> Type of the messages to unregister.</typeparam>
		public void UnregisterAll<TNotification>()
		{
			Type type = typeof(TNotification);
			using (_criticalSection.GetWriteLock())
			{
				// A type never registered is already empty; the empty list stays as the key.
				if (_references.TryGetValue(type, out var messages))
					messages.Clear();
			}
			CleanUp();
		}

		/// <summary>
		/// Unregisters all recipients of messages of type <typeparamref name="TNotification" />
		/// that were registered with the given identification code.
		/// </summary>
		/// <typeparam name="TNotification"> Type of the messages to unregister.</typeparam>
		/// <param name="identCode">Identification code of messages.</param>
		public void UnregisterAll<TNotification>(string identCode)
		{
			Type type = typeof(TNotification);
			using (_criticalSection.GetWriteLock())
			{
				foreach (ActionIdentifier message in _references.TryGetValue(type, out var messages) ? messages : [])
				{
					if (message.Action.IsAlive)
					{
						// Unlike Unregister, a null code here matches only registrations without a
						// code.
						if (message.IdentificationCode == identCode)
						{
							message.Action.Unload();
						}
					}
				}
			}
			CleanUp();
		}

		#endregion

		private void Send<TNotification>(TNotification notification, IEnumerable<ActionIdentifier> recipients)
		{
			foreach (ActionIdentifier message in recipients)
			{
				// A handler registered for another notification type is invoked without the
				// argument.
				var weakAction = message.Action as WeakReferenceAction<TNotification>;
				if (weakAction != null)
				{
					weakAction.Execute(notification);
				}
				else
				{
					message.Action.Execute();
				}
			}
		}

		private void CleanUp()
		{
			// Interlocked keeps the count correct when called from several threads outside the
			// lock.
			if (Interlocked.Increment(ref _cleanUpCount) > c_CleanUpLimit)
			{
				CleanUpCore();
			}
		}

		private void CleanUpCore()
		{
			// A collection is forced so dead recipients report not alive before pruning.
			System.GC.Collect();

			using (_criticalSection.GetWriteLock())
			{
				foreach (List<ActionIdentifier> messages in _references.Values)
				{
					messages.RemoveAll(ai => !ai.Action.IsAlive);
				}
				_cleanUpCount = 0;
			}
		}
	}
}
