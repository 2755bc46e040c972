/*
 * Declares an empty message type and a ShowProjectOverview message that passes a filename to
 * ShowDiagnose and rejects blank filenames.
 */
using System;
using WorkScheduler.Base.Common;

namespace WorkScheduler.Base.Notification
{
	public class NewObsoleteMessage
	{
		public NewObsoleteMessage() { }
	}

	public class ShowProjectOverview : ShowDiagnose
	{
		public ShowProjectOverview(string filename)
			: base(filename)
		{
			if (string.IsNullOrWhiteSpace(filename))
				throw new ArgumentNullException(nameof(filename));
		}
	}
}
