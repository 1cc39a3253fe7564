/*
 * Plain record of a payment id, URL, title and integer price.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Web;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class PayResult
    {
        public string UserPayId { get; set; }
        public string url { get; set; }
        public string Title { get; set; }
        public int Price { get; set; }
        /// <summary>
        /// The text form leaves out Price.
        /// </summary>
        public override string ToString()
        {
            return $"URL: {url}, Title: {Title}, UserPayId: {UserPayId}";
        }
    }
}
