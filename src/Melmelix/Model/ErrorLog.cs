/*
 * Entity for one stored log entry, filled by Logging.Log with a level name, message text and local
 * time.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melmelix.Model
{
	[Table("ErrorLog")]
	public class ErrorLog : ModelBase
	{
        public string Level { get; set; }
        public string Message { get; set; }
        public string CurrentUser { get; set; }
        public DateTime Zeitpunkt { get; set; }
	}
}
