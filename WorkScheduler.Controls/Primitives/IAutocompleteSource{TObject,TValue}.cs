/*
 * Typed counterpart of the autocomplete source; Search hides the untyped one, and the conversions
 * add typed overloads.
 */
using System.Collections.Generic;

namespace WorkScheduler.Controls.Primitives
{
	public interface IAutocompleteSource<TObject, TValue> : IAutocompleteSource
	{
		new IEnumerable<TObject> Search(string searchTerm);

		TValue GetSelectedValueFromObject(TObject obj);

		TObject GetObjectFromSelectedValue(TValue key);
	}
}
