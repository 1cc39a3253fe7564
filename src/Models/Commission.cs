/*
 * One commission record whose ToString shows the amount in yuan, e.g. 1250 fen prints as 12.5元.
 */
namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// 佣金记录
    /// </summary>
    public class Commission
    {
        public string? _id { get; set; }
        // 金额，单位：分
        public int amount { get; set; }
        public DateTime createdAt { get; set; }

        public override string ToString()
        {
            return $"{createdAt:yyyy-MM-dd HH:mm}  佣金 {amount / 100.0}元";
        }
    }
}
