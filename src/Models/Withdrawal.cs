/*
 * One withdrawal record. ToString shows yuan and state, and any status other than 1 prints as in
 * progress, e.g. 500 fen with status 2 shows 5元 处理中.
 */
namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// 提现申请
    /// </summary>
    public class Withdrawal
    {
        public string? _id { get; set; }
        // 金额，单位：分
        public int amount { get; set; }
        // 0 处理中，1 已到账
        public int status { get; set; }
        public DateTime createdAt { get; set; }

        public override string ToString()
        {
            return $"{createdAt:yyyy-MM-dd HH:mm}  提现 {amount / 100.0}元  {(status == 1 ? "已到账" : "处理中")}";
        }
    }
}
