/*
 * Account data as sent by the server in JSON, with two local-only properties that are left out of
 * serialization. Money is held in fen, and member_level indexes the name table in MemberLevel.
 */
using Newtonsoft.Json;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class User
    {
        public string? _id { get; set; }
        public string? shortid { get; set; }
        public string? openid { get; set; }
        // 当前登录的设备 id，退出登录后为空
        public string? pcid { get; set; }
        // 登录时发给本人的令牌，请求头 Authorization: Bearer {token}
        public string? token { get; set; }
        public string? nickname { get; set; }
        public string? headimgurl { get; set; }
        // 用户类型：0 普通，1 机构，2 及以上可审核，3 及以上可上传环境
        public int uType { get; set; }
        // 会员等级 0-4
        public int member_level { get; set; }
        // 余额，单位：分
        public int money { get; set; }
        // 邀请人 id
        public string? parent_user { get; set; }
        public string? ServiceQr { get; set; }
        public string? AuthorQr { get; set; }
        public string? WalletQr { get; set; }
        public List<VipItem>? VipPrice { get; set; }
        public List<string>? Devices { get; set; }
        public List<GpuInfo>? GpuInfos { get; set; }
        // 邀请的下级用户
        public List<User>? subUsers { get; set; }
        public DateTime createdAt { get; set; }

        // 本地使用：邀请层级（一级/二级）
        [JsonIgnore]
        public string? LevelInChinese { get; set; }

        /// <summary>
        /// Read-only and ignored by JSON, so it is never sent to or filled from the server.
        /// </summary>
        [JsonIgnore]
        public string MemberLevel
        {
            get
            {
                string[] types = { "普通用户", "白银会员", "黄金会员", "铂金会员", "钻石会员" };
                // A level outside 0–4, e.g. 7 or -1, falls back to the first name, so bad data
                // shows as an ordinary user.
                return member_level >= 0 && member_level < types.Length ? types[member_level] : types[0];
            }
        }
    }
}
