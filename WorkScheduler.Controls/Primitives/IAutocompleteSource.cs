/*
 * Declares term search, conversion both ways between an item and its selected value, and a variant
 * that also raises ItemsChanged.
 */
using System;
using System.Collections;

namespace WorkScheduler.Controls.Primitives
{
	public interface IAutocompleteSource
	{
		IEnumerable Search(string searchTerm);

		object GetSelectedValueFromObject(object obj);

		object GetObjectFromSelectedValue(object key);
	}

	public interface IAutocompleteSourceItemsChanged : IAutocompleteSource
	{
		event EventHandler<AutocompleteSourceItemsChangedEventArgs> ItemsChanged;
	}
}
