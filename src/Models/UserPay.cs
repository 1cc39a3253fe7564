/*
 * Payment order; wxOrder is an untyped object, so callers must cast it.
 */
namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// 付款单（会员卡、项目购买）
    /// </summary>
    public class UserPay
    {
        public string? _id { get; set; }
        // 微信支付订单，付款成功后才有
        public object? wxOrder { get; set; }
    }
}
