/*
 * Holds one console message with its type and creation time.
 */
using System;

namespace Wpf.Ui.Demo.Mvvm.Models
{
	public class ConsoleMessage
	{
		public string Message { get; set; }
		public string Type { get; set; }
		public DateTime Timestamp { get; set; } = DateTime.Now;
	}
}
