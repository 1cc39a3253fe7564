namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// 提现记录接口的响应，data 为加密后的提现列表
    /// </summary>
    public class WithdrawalResponse
    {
        public string data { get; set; }
    }
}
