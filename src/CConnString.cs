/*
 * Supplies connection strings and a command timeout taken from the application's appSettings,
 * caching each string in a static field. The three string getters share one pattern: test the
 * field, take myLock, then read the setting. A missing setting leaves the field null, so it is
 * looked up again on the next access. Only connString has a fallback, which fetches and decrypts a
 * value through dsplaysourceSoapClient. manageDB copies connString once, when each of its
 * instances is built.
 */
using System;
using config;
using System.Data.SqlClient;
using log4net;

namespace ClsDatabase
{
    /// <summary>
    /// 连接数据库 CConnString类
    /// </summary>
    public class CConnString
    {
        /// <summary>
        /// These caches stay null until a read finds their setting. An empty value also counts as
        /// unset, so the getter rereads the configuration on every access until something non-empty
        /// is stored.
        /// </summary>
        private static string _connString;
        private static string _connString_money;
        private static string _connString_poker;
        //log4net主类
        public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        //定义一个同步锁对象
        private static object myLock = new object();

        /// <summary>
        /// 获取连接钱包 字符串
        /// </summary>
        public static string connString_money
        {
            get
            {
                if (string.IsNullOrEmpty(_connString_money))
                {
                    // One lock serves all three strings and the timeout, so a slow fallback inside
                    // connString also holds up the other properties until it finishes.
                    lock (myLock)
                    {
                        if (System.Configuration.ConfigurationManager.AppSettings["SqlConnectionString_money"] != null)
                        {
                            _connString_money = System.Configuration.ConfigurationManager.AppSettings["SqlConnectionString_money"];
                        }
                    }
                } return _connString_money;
            }
        }
        /// <summary>
        /// 获取连接扑克 字符串
        /// </summary>
        public static string connString_Poker
        {
            get
            {
                if (string.IsNullOrEmpty(_connString_poker))
                {
                    lock (myLock)
                    {
                        if (System.Configuration.ConfigurationManager.AppSettings["SqlConnectionString_poker"] != null)
                        {
                            _connString_poker = System.Configuration.ConfigurationManager.AppSettings["SqlConnectionString_poker"];
                        }
                    }
                } return _connString_poker;
            }
        }
        /// <summary>
        /// 获取连接主后台 字符串
        /// </summary>
        public static string connString
        {
            get
            {
                //获取应用程序配置文件的连接字符串
                if (string.IsNullOrEmpty(_connString))
                {
                    lock (myLock)
                    {
                        if (System.Configuration.ConfigurationManager.AppSettings["SqlConnectionString"] != null)
                        {
                            _connString = System.Configuration.ConfigurationManager.AppSettings["SqlConnectionString"];
                        }
                        else
                        {
                            // This branch runs only when SqlConnectionString is absent, and it
                            // fetches only if play_form_code is set. Any failure is logged and
                            // swallowed, leaving _connString null so the next access tries again.
                            try
                            {
                                ds.dsplaysourceSoapClient soapClient = new ds.dsplaysourceSoapClient();
                                if (System.Configuration.ConfigurationManager.AppSettings["play_form_code"] != null)
                                {
                                    string play_form_code = System.Configuration.ConfigurationManager.AppSettings["play_form_code"];
                                    string password = System.Configuration.ConfigurationManager.AppSettings["password"];
                                    string pwd = System.Configuration.ConfigurationManager.AppSettings["pwd"];
                                    // The pwd and play_form_code settings go to GetDbString, and
                                    // its reply is passed with the password setting to
                                    // config.StringUtil.decrypt. The result is stored through
                                    // setConnString while myLock is still held.
                                    setConnString(config.StringUtil.decrypt(soapClient.GetDbString(pwd, play_form_code), password));
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex);
                            }
                        }
                    }
                }
                return _connString;
            }
        }
        /// <summary>
        /// 动态设置连接字符串
        /// </summary>
        /// <param name="connString"></param>
        public static void setConnString(string connString)
        {
            // Writes without taking myLock. Once a non-empty value is set, the connString getter
            // returns it without reading the configuration, but manageDB instances built earlier
            // keep the string they copied.
            _connString = connString;
        }

        /// <summary>
        /// 获取Sql执行超时时间 没有配置就返回30
        /// </summary>
        public static int SqlCommandTimeout
        {
            // Reads the setting on every access rather than caching it. A value such as "60" gives
            // 60 and a missing key gives 30. A non-numeric value makes Convert.ToInt32 throw a
            // FormatException to the caller.
            get
            {
                lock (myLock)
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["SqlCommandTimeout"] != null)
                    {
                        return Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SqlCommandTimeout"]);
                    }
                    else
                    {
                        return 30;
                    }
                }
            }
        }
    }
}
