/*
 * Gives fixed integer codes to poker request kinds.
 */
namespace ClsDatabase.Api
{
   public enum PokerMethodType
    {
        Login=0,
        QueryAvailableBetBalance=1,
        Deposit=2,
        TransferMoney=3,
        QueryOrderByID=4,
        CheckUserOnlineStatus=5,
        QueryOrder=6,
        QueryUserInfo=7,
        KickUser=8,
        /// <summary>
        /// Jumps from 8 to 14, so codes 9 through 13 have no name.
        /// </summary>
        QueryAgentBalance=14,

    }
}
