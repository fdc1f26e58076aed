/*
 * Maps an account type code to a Chinese display name, treating H and ML alike as members; any
 * other code, including null, is returned unchanged.
 */
namespace Utity.Common
{
    public class Function
    {
        /// <summary>
        /// 帐号种类名称(H=会员,D=代理,ML=会员,TEST=测试帐号)
        /// </summary>
        public static string getUserTypeName(string userType)
        {
            switch (userType)
            {
                case "H":
                case "ML":
                    return "会员";
                case "D":
                    return "代理";
                case "TEST":
                    return "测试帐号";
                default:
                    return userType;
            }
        }
    }
}
