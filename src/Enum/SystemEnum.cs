/*
 * Holds three login-type labels in a shared static array.
 */
using System;

namespace ClsDatabase.Enum
{
   public  class SystemEnum
    {

        public SystemEnum()
        {

        }



        public static  string[]  LoginType = { "网页版", "手机版-Android", "手机版-IOS" };

    }
}
