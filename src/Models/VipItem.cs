/*
 * Plain record of a checked flag and a price, without change notification.
 */
namespace Wpf.Ui.Demo.Mvvm.Models
{
	public class VipItem
	{
		public bool IsChecked { get; set; }
		public double Price { get; set; }
	}
}
