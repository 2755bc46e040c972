using System;
using WorkScheduler.Base.Common.Memento;

namespace WorkScheduler.Base.Model
{
	/// <summary>
	/// Klasse, die Änderungen im Model aufzeichnet. Die Klasse ist zugleich rückgängig-barer
	/// Model-Datensatz.
	/// </summary>
	public abstract class NotifyableUndoObject : NotifyableObject
	{
		#region Felder

		/// <summary>
		/// Never null once the constructor has returned.
		/// </summary>
		protected readonly Caretaker caretaker_;
		#endregion Felder

		#region Konstruktoren

		/// <summary>
		/// Initialisiert eine neue Instanz der <see cref="NotifyableUndoObject"/>-Klasse.
		/// </summary>
		public NotifyableUndoObject(Caretaker caretaker) : base()
		{
			caretaker_ = caretaker ?? throw new ArgumentNullException(nameof(caretaker));
		}
		#endregion // Konstruktoren

		#region Methoden

		/// <summary>
		/// Löst das Hinzufügen des Mementos zur Caretaker aus. <see cref="NotifyableObject.OnPropertyChanging{T}"/>
		/// </summary>
		protected override void OnPropertyChanging<T>(T oldValue, string? propertyName)
		{
			// Stores the value from before the change so that undo can restore it; a null property
			// name is recorded as an empty string.
			caretaker_?.Add(new ObjectMemento(this, propertyName ?? string.Empty, oldValue));
		}
		#endregion // Methoden
	}
}
