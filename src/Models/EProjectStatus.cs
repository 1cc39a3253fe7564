/*
 * Integer project status codes; 0, taken offline, has no named constant here.
 */
namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// 项目状态（ProjectItem.Status），0 为已下架
    /// </summary>
    public static class EProjectStatus
    {
        public const int Online = 1;
        public const int UnderReview = 2;
        public const int ToBeModified = 3;
        public const int Rejected = 4;
    }
}
