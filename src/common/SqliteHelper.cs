/*
 * Maps objects whose types carry ByTable attributes to rows in three SQLite files in the
 * application's base directory: two desk databases that share one schema, and a common database. A
 * mode number picks the file for every call. Insert, update and delete build parameterized SQL by
 * reflecting over the attributes on the type and its properties; list forms run one statement at a
 * time without a transaction and count the successes. InsertOrUpdate runs a count query on the key
 * columns first to choose between the two. Query maps result columns back to properties by column
 * name. Each public call opens its own connection, logs any SQLiteException and then returns 0,
 * null or the rows built so far. Init creates the missing files and their tables, so it has to run
 * before the other calls on a fresh install.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Collections.Specialized;
using RenlaDex.common.annotation;
using System.Linq;
using System.Windows;
using RenlaDex.app;
using RenlaDex.login.window;

namespace RenlaDex.common
{
    /// <summary>
    /// sqlite3数据库帮助类
    /// </summary>
    class SqliteHelper
    {
        // 对象加锁
        private static object InstanceLock = new object();

        // 实例
        private static SqliteHelper _instance;

        /// <summary>
        /// 数据连接串
        /// </summary>
        /// <param name="mode">1 售货；2 柜台；-1 其他</param>
        /// <returns></returns>
        private string GetConn(int? mode) {
            // AutoMode is replaced by the login window's current mode before the comparisons
            // below, so one caller value follows whichever desk is active; a null mode never
            // equals the constant and passes through unchanged.
            if (mode == Constants.AutoMode) {
                mode = LoginWindow.CurrentMode;
            }
            // 售货端
            if (mode == Constants.ShMode)
            {
                return ShConStr;
            }
            // 柜台端
            else if (mode == Constants.GhMode)
            {
                return GhConStr;
            }
            else
            {
                // Any value matching neither desk mode lands here, including null and the -1 that
                // Init and DropAllData pass for the common database.
                return CommonConStr;
            }
        }
        // 售货端数据库地址
        private static readonly string ShConStr = "Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "NorlaNo.db";
        // 柜台端数据库地址
        private static readonly string GhConStr = "Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "ZalmevioGhb.db";
        // 公共数据库地址
        private static readonly string CommonConStr = "Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "ZalmevioCommon.db";
        // 售货端数据库文件
        private static readonly string ShDbPath = AppDomain.CurrentDomain.BaseDirectory + "NorlaNo.db";
        // 柜台端数据状文件
        private static readonly string GhDbPath = AppDomain.CurrentDomain.BaseDirectory + "ZalmevioGhb.db";
        // 公共数据库文件
        private static readonly string CommonDbPath = AppDomain.CurrentDomain.BaseDirectory + "ZalmevioCommon.db";
        // 构造函数
        private SqliteHelper() { }
        /// <summary>
        /// 实例
        /// </summary>
        public static SqliteHelper Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both saw null from each building an instance.
                if (_instance == null)
                {
                    lock (InstanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new SqliteHelper();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 初始化数据
        /// 检测数据库文件，若不存在，则新建并创建数据表
        /// </summary>
        public void Init() {
            // 售货端数据库文件是否不存在
            bool isNewShDb = false;
            // Whether each desk file was newly created is recorded here, because only new files
            // receive tables further down.
            if (!File.Exists(ShDbPath)) {
                isNewShDb = true;
                // CreateFile only makes an empty database file; its tables are added by the
                // statements later in this method.
                SQLiteConnection.CreateFile(ShDbPath);
            }
            

            // 柜台端数据库文件是否不存在
            bool isNewGhDb = false;
            if (!File.Exists(GhDbPath)) {
                isNewGhDb = true;
                SQLiteConnection.CreateFile(GhDbPath);
            }

            // 公共数据库文件是否不存在
            if (!File.Exists(CommonDbPath))
            {
                SQLiteConnection.CreateFile(CommonDbPath);
                // The common tables are created only in the same branch that created the common
                // file, so an existing common file is never altered.
                List<TransModel> list = new List<TransModel>() { 
                    new TransModel(){Sql="CREATE TABLE t_system_param(`key` VARCHAR(64) NOT NULL,`value` VARCHAR(128),PRIMARY KEY(key));"},
                    new TransModel(){Sql="CREATE TABLE t_tenant_config(`key` VARCHAR(64) NOT NULL,`value` VARCHAR(128),PRIMARY KEY(key));"},
                    new TransModel(){Sql="CREATE TABLE t_tenant_info(`tenant_id` BIGINT(20) NOT NULL,`username` VARCHAR(64) NOT NULL,`tenant_name` VARCHAR(64),`mobile_phone` VARCHAR(20),`tel_phone` VARCHAR(20),`qq` VARCHAR(20),`email` VARCHAR(128),`first_address` VARCHAR(64),`second_address` VARCHAR(64),`third_address` VARCHAR(64),`fourth_address` VARCHAR(128),`address` VARCHAR(128),`industry` VARCHAR(64),`personal_alipay_code_link` VARCHAR(128),`personal_wechat_code_link` VARCHAR(128),`last_login_time` DATETIME,`open_id` VARCHAR(64),`wxacode_url` VARCHAR(128),`created_time` DATETIME,`created_timestamp` BIGINT(20),   PRIMARY KEY (`tenant_id`));"},
                };
                // Each CREATE runs on its own, so one failing statement is logged and the other
                // two still run.
                ExecWithoutTransaction(-1, list);
                
            }
            // When both desk files already existed, the method stops here, and an existing file
            // that lacks some tables is left as it is.
            if (!isNewShDb && !isNewGhDb) return;

            // One list serves both desk databases, which is why they share a schema; the
            // statements carry no parameters, so reusing the same TransModel objects is harmless.
            List<TransModel> deskTables = new List<TransModel>() { 
                new TransModel() { Sql = "CREATE TABLE t_employee(`id` VARCHAR(64) NOT NULL,`employee_code` VARCHAR(64),`employee_name` VARCHAR(64),`password` VARCHAR(64),`mobile_phone` VARCHAR(20),`permission` VARCHAR(256),`enable_flag` TINYINT(1) default 1,PRIMARY KEY(id));" },
                new TransModel() { Sql = "CREATE TABLE t_product(`id` VARCHAR(64) NOT NULL,`px` INTEGER(3),`product_code` VARCHAR(64),`product_name` VARCHAR(64),`pinyin` VARCHAR(64),`produce_address` VARCHAR(128),`product_spec` VARCHAR(64),`image_name` VARCHAR(128),`enable_flag` TINYINT(1) default 1,PRIMARY KEY (`id`));" },
                new TransModel() { Sql = "CREATE TABLE t_vip(`id` VARCHAR(64) NOT NULL,`px` INTEGER(3),`vip_code` VARCHAR(64),`vip_name` VARCHAR(64),`pinyin` VARCHAR(64),`mobile_phone` VARCHAR(16),`account_balance` DECIMAL(14,2) NOT NULL DEFAULT 0,`predict_account_balance` DECIMAL(14,2) NOT NULL DEFAULT 0,`tag` VARCHAR(64),`wechat` VARCHAR(32),`qq` VARCHAR(20),`address` VARCHAR(128),`email` VARCHAR(128),`telephone` VARCHAR(32),`last_balance_time` DATETIME,`last_balance_clear_time` DATETIME,`total_not_pay_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`today_sh_weight` DECIMAL(14,2) NOT NULL DEFAULT 0,`today_sh_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`today_pay_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`today_pay_discount_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`today_gh_weight` DECIMAL(14,2) NOT NULL DEFAULT 0,`today_gh_money` DECIMAL(14,2) NOT NULL DEFAULT 0,`today` DATE,`enable_flag` TINYINT(1) default 1,`created_time` DATETIME,`description` VARCHAR(256),PRIMARY KEY(id));" },
                new TransModel() { Sql = "CREATE TABLE t_sz_type(`id` VARCHAR(64) NOT NULL,`sz_type_code` VARCHAR(64),`sz_type_name` VARCHAR(64),`enable_flag` TINYINT(1) default 1,PRIMARY KEY (`id`))" },
                new TransModel() { Sql = "CREATE TABLE t_shift(`id` VARCHAR(64) NOT NULL,`on_duty_time` DATETIME NOT NULL,`off_duty_time` DATETIME NOT NULL,`created_user` VARCHAR(64) NOT NULL,PRIMARY KEY (`id`));" },
                new TransModel() { Sql = "CREATE TABLE t_print_config(`key` VARCHAR(64) NOT NULL,`value` VARCHAR(128),PRIMARY KEY (`key`))" },
                new TransModel() { Sql = "CREATE TABLE t_quick_note(`id` INTEGER PRIMARY KEY autoincrement,`content` VARCHAR(64),`created_time` DATETIME,`created_timestamp` BIGINT(20))" },
            };
 
            // Each desk file is filled only if it was new, so with one new file and one old file,
            // only the new file gets the seven tables.
            if (isNewShDb)
            {
                // 创建售货端数据表
                ExecWithoutTransaction(Constants.ShMode,deskTables);
                
            }
            if (isNewGhDb)
            {
                // 创建柜台端数据表
                ExecWithoutTransaction(Constants.GhMode, deskTables);
            }
        }

        /// <summary>
        /// 清空数据库中所有数据
        /// </summary>
        /// <returns></returns>
        public int DropAllData()
        {
            // Rows are deleted and the tables are kept, so no Init run is needed afterward.
            List<TransModel> commonStatements = new List<TransModel>(){
                new TransModel() { Sql = "DELETE FROM t_system_param"},
                new TransModel() { Sql = "DELETE FROM t_tenant_config"},
                new TransModel() { Sql = "DELETE FROM t_tenant_info"}
            };
            // -1 sends these statements to the common database through the fallback branch of
            // GetConn.
            ExecWithoutTransaction(-1, commonStatements);
            // The last statement clears the AUTOINCREMENT counter that SQLite keeps for
            // t_quick_note, so new notes start again from id 1 rather than continuing after the
            // deleted ids.
            List<TransModel> deskStatements = new List<TransModel>(){
                new TransModel() { Sql = "DELETE FROM t_employee" },
                new TransModel() { Sql = "DELETE FROM t_product"},
                new TransModel() { Sql = "DELETE FROM t_vip"},
                new TransModel() { Sql = "DELETE FROM t_sz_type"},
                new TransModel() { Sql = "DELETE FROM t_shift"},
                new TransModel() { Sql = "DELETE FROM t_print_config"},
                new TransModel() { Sql = "DELETE FROM t_quick_note"},
                new TransModel() { Sql = "DELETE FROM sqlite_sequence WHERE name = 't_quick_note'"},


            };
            // The same statements run against both desk databases, one after the other; failures
            // in either are logged and not reported.
            ExecWithoutTransaction(Constants.ShMode, deskStatements);
            ExecWithoutTransaction(Constants.GhMode, deskStatements);
            // The result is 1 whatever the individual statements did, so callers cannot learn from
            // it how many tables were emptied.
            return 1;
        }

        #region 插入和批量插入

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        public int Insert(int? mode, object obj)
        {
            // Null input writes nothing and reports 0 affected rows.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                // Only a generic List<T> is recognised as a batch; arrays and other collections
                // fall to the single-object branch and are reflected on as one object.
                if (obj.GetType().IsGenericType && obj.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    System.Collections.IEnumerable ienumerable = (System.Collections.IEnumerable)obj;
                    // Copying into List<object> makes the call below bind to the generic overload
                    // with T as object; each item is still reflected on by its runtime type.
                    List<Object> list = ienumerable.Cast<Object>().ToList();
                    return Insert(mode, list);
                }
                else
                {
                    // GenerateInsertSql returns the SQL text in slot 0 and the parameter array in
                    // slot 1, or null when no column has a value.
                    object[] p = GenerateInsertSql(obj);
                    if (p == null) return 0;
                    // The result is the affected-row count from ExecuteNonQuery, which is also 0
                    // when a SQLiteException was logged.
                    return ExecuteNonQuery(mode, (string)p[0], (SQLiteParameter[])p[1]);
                }
            }

        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        /// <param name="list">数据列表</param>
        /// <returns></returns>
        public int Insert<T>(int? mode, List<T> list)
        {
            // An empty or null list returns 0 without opening a connection.
            if (list == null || list.Count == 0)
            {
                return 0;
            }
            else
            {
                List<TransModel> models = new List<TransModel>();
                foreach (T item in list)
                {
                    object[] p = GenerateInsertSql(item);
                    // Items with no insertable value are skipped silently and do not count toward
                    // the result.
                    if (p == null) continue;
                    models.Add(new TransModel() { Sql = (string)p[0], SqLiteParameters = (SQLiteParameter[])p[1] });
                }
                // The count is of statements that ran without a SQLiteException, not of rows;
                // earlier inserts stay in place when a later one fails.
                return ExecWithoutTransaction(mode, models);
            }
        }
        #endregion

        #region 更新和批量更新

        /// <summary>
        /// 批量更新数据
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        /// <param name="list">数据列表</param>
        /// <returns></returns>
        public int Update<T>(int? mode, List<T> list)
        {
            // An empty or null list returns 0 without opening a connection.
            if (list == null || list.Count == 0)
            {
                return 0;
            }
            else
            {
                List<TransModel> models = new List<TransModel>();
                foreach (T item in list)
                {
                    // A null result covers a null key, a missing key, or no non-null column to
                    // set, and that item is dropped.
                    object[] p = GenerateUpdateSql(item);
                    if (p == null) continue;
                    models.Add(new TransModel() { Sql = (string)p[0], SqLiteParameters = (SQLiteParameter[])p[1] });
                }
                // Each update commits on its own; the returned number counts statements that ran,
                // even an update whose WHERE matched no row.
                return ExecWithoutTransaction(mode, models);
            }
        }
        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        public int Update(int? mode, object obj) {
            // Null input updates nothing and reports 0.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                // The same List<T> test as in Insert sends lists to the batch overload; any other
                // object is updated as one row.
                if (obj.GetType().IsGenericType && obj.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    System.Collections.IEnumerable ienumerable = (System.Collections.IEnumerable)obj;
                    List<Object> list = ienumerable.Cast<Object>().ToList();
                    return Update<Object>(mode,list);
                }
                else
                {
                    object[] p = GenerateUpdateSql(obj);
                    if (p == null) return 0;
                    return ExecuteNonQuery(mode, (string)p[0], (SQLiteParameter[])p[1]);
                }

            }
        }
        #endregion

        #region 删除和批量删除

        /// <summary>
        /// 批量删除数据
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        /// <param name="list">数据列表</param>
        /// <returns></returns>
        public int Delete<T>(int? mode, List<T> list)
        {
            // An empty or null list returns 0 without opening a connection.
            if (list == null || list.Count == 0)
            {
                return 0;
            }
            else
            {
                List<TransModel> models = new List<TransModel>();
                foreach (T item in list)
                {
                    // Items with a null key produce no statement, so they are never deleted.
                    object[] p = GenerateDeleteSql(item);
                    if (p == null) continue;
                    models.Add(new TransModel() { Sql = (string)p[0], SqLiteParameters = (SQLiteParameter[])p[1] });
                }
                // The count is of delete statements that ran, including ones that matched no row.
                return ExecWithoutTransaction(mode, models);
            }
        }

        /// <summary>
        /// 删除或批量删除数据
        /// </summary>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        public int Delete(int? mode, object obj)
        {
            // Null input deletes nothing and reports 0.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                // Lists go to the batch overload; a single object becomes one keyed DELETE, or
                // nothing when its key is null.
                if (obj.GetType().IsGenericType && obj.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    System.Collections.IEnumerable ienumerable = (System.Collections.IEnumerable)obj;
                    List<Object> list = ienumerable.Cast<Object>().ToList();
                    return Delete(mode, list);
                }
                else
                {
                    object[] p = GenerateDeleteSql(obj);
                    if (p == null) return 0;
                    return ExecuteNonQuery(mode, (string)p[0], (SQLiteParameter[])p[1]);
                }

            }
        }

        #endregion

        #region 根据对象的主键判断是插入还是更新
        /// <summary>
        /// 插入或更新数据
        /// </summary>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        public int InsertOrUpdate(int? mode, object obj)
        {
            // Null input writes nothing and reports 0.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                // A List<T> is handed to the batch overload, which shares one opened connection
                // and command across the items.
                if (obj.GetType().IsGenericType && obj.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    System.Collections.IEnumerable ienumerable = (System.Collections.IEnumerable)obj;
                    List<Object> list = ienumerable.Cast<Object>().ToList();
                    return InsertOrUpdate(mode, list);
                }
                else
                {
                    // This connection and its command are handed to DoInsertOrUpdate; the
                    // existence check and the write below open their own connections through
                    // ExecuteScalar and ExecuteNonQuery.
                    using (SQLiteConnection connection = new SQLiteConnection(GetConn(mode)))
                    {
                        try
                        {
                            connection.Open();
                            using (SQLiteCommand cmd = new SQLiteCommand(connection))
                            {
                                // The result is the affected-row count of whichever statement was
                                // chosen, or 0 when the object produced no SQL.
                                return DoInsertOrUpdate(mode, obj, cmd);
                            }
                        }
                        catch (SQLiteException er)
                        {
                            App.log.Error(er.Message);
                            App.log.Error(er.StackTrace);
                        }
                        // Reached only after a logged SQLiteException, so a failure and a write of
                        // nothing both return 0.
                        return 0;
                    }
                }
            }
        }
        #endregion

      
        #region 根据list的主键判断是插入还是更新，然后批量插入或更新数据
        /// <summary>
        /// 批量插入或更新数据
        /// </summary>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        /// <returns>处理条数</returns>
        public int InsertOrUpdate<T>(int? mode, List<T> list)
        {
            // An empty or null list returns 0 without opening a connection.
            if (list == null || list.Count == 0)
            {
                return 0;
            }
            else
            {
                // Counts items processed, not rows written.
                int result = 0;
                using (SQLiteConnection connection = new SQLiteConnection(GetConn(mode)))
                {
                    try
                    {
                        connection.Open();
                        using (SQLiteCommand cmd = new SQLiteCommand(connection))
                        {
                            foreach (T obj in list)
                            {
                                try
                                {
                                    // The return value is ignored, so an item that produced no SQL
                                    // is still counted below.
                                    DoInsertOrUpdate(mode, obj, cmd);
                                    // Reached for every item whose call raised no SQLiteException
                                    // here; failures inside ExecuteScalar and ExecuteNonQuery are
                                    // caught there and do not stop the count.
                                    result++;
                                }
                                catch (SQLiteException er)
                                {
                                    App.log.Error(er.Message);
                                    App.log.Error(er.StackTrace);
                                }
                            }
                        }
                    }
                    catch (SQLiteException er)
                    {
                        // Only a failure opening the connection lands here, and the result is then
                        // 0.
                        App.log.Error(er.Message);
                        App.log.Error(er.StackTrace);
                    }
                }
                // For example, three items where the second throws a SQLiteException from this
                // loop give 2.
                return result;
            }
        }


        #endregion

        #region 查询数据
        /// <summary>
        /// 执行查询
        /// </summary>
        /// <typeparam name="T">查询里列的接收对象</typeparam>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        /// <param name="cmdText">sql语句</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public List<T> Query<T>(int? mode, string cmdText, params SQLiteParameter[] parameters)
        {
            Type t = typeof(T);
            // Public properties of T are scanned once, before any row is read, so the reflection
            // cost does not grow with the number of rows.
            PropertyInfo[] tProperties = t.GetProperties();
            List<ByTable> byTables = new List<ByTable>();
            List<PropertyInfo> propertyInfos = new List<PropertyInfo>();
            List<T> result = new List<T>();
            foreach (PropertyInfo info in tProperties)
            {
                object[] attrs = info.GetCustomAttributes(false);
                // Properties without attributes are ignored, and so are properties whose
                // attributes include no ByTable.
                if (attrs.Length > 0)
                {
                    ByTable byTable = FindByTable(attrs);
                    // A ByTable with an empty Column is skipped, so such a property is never
                    // filled from the result.
                    if (byTable == null || byTable.Column == "")
                    {
                        continue;
                    }
                    // byTables and propertyInfos are filled together, so the same index in the
                    // loop below refers to one property and its column.
                    byTables.Add(byTable);
                    propertyInfos.Add(info);
                }
            }
            // T needs a public parameterless constructor, because each row is built with
            // Activator.CreateInstance<T>.
            using (SQLiteConnection connection = new SQLiteConnection(GetConn(mode)))
            {
                try
                {
                    connection.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(connection))
                    {
                        cmd.CommandText = cmdText;
                        // Parameters are passed to SQLite separately from the SQL text, and their
                        // names must match the placeholders in cmdText.
                        cmd.Parameters.AddRange(parameters);
                        // With CloseConnection, closing the reader also closes the connection; the
                        // using block disposes it in either case.
                        SQLiteDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                        while (reader.Read())
                        {
                            #region  遍历c#对应的sql对象属性，然后用反射把值填入
                            // Every row yields a new object, and properties whose columns are
                            // absent keep the values set by the constructor.
                            T obj = Activator.CreateInstance<T>();
                            // The row is read as a name-to-text collection, so every column value
                            // reaches the conversion below as a string.
                            NameValueCollection row = reader.GetValues();
                            for (int i = 0, length = byTables.Count; i < length; i++)
                            {
                                try
                                {
                                    //通过列表对象属性里的别名，查找对应的值
                                    string columnValue = row[byTables[i].Column];
                                    // A column missing from the SELECT gives null here, and the
                                    // property is left untouched.
                                    if (columnValue == null) continue;
                                    //获取值对应c#中的类型
                                    object value = null;
                                    //字符串类型直接赋值
                                    if (propertyInfos[i].PropertyType.ToString() == "System.String")
                                    {
                                        // String properties take the text as is, including an
                                        // empty string.
                                        value = columnValue;
                                    }
                                    else
                                    {
                                        // For non-string properties, blank text leaves the
                                        // property at its default instead of failing a conversion.
                                        if (string.IsNullOrWhiteSpace(columnValue))
                                        {
                                            continue;
                                        }
                                        // Matching on the type's full name covers each numeric,
                                        // date and boolean type together with its Nullable form;
                                        // any other type leaves value null when it is set.
                                        switch (propertyInfos[i].PropertyType.ToString())
                                        {
                                            case "System.Int64":
                                            case "System.Nullable`1[System.Int64]":
                                                value = Convert.ToInt64(columnValue);
                                                break;
                                            case "System.Int32":
                                            case "System.Nullable`1[System.Int32]":
                                                value = Convert.ToInt32(columnValue);
                                                break;
                                            case "System.Int16":
                                            case "System.Nullable`1[System.Int16]":
                                                value = Convert.ToInt16(columnValue);
                                                break;
                                            case "System.Byte":
                                            case "System.Nullable`1[System.Byte]":
                                                value = Convert.ToByte(columnValue);
                                                break;
                                            case "System.Double":
                                            case "System.Nullable`1[System.Double]":
                                                value = Convert.ToDouble(columnValue);
                                                break;
                                            case "System.Decimal":
                                            case "System.Nullable`1[System.Decimal]":
                                                value = Convert.ToDecimal(columnValue);
                                                break;
                                            case "System.Single":
                                            case "System.Nullable`1[System.Single]":
                                                value = Convert.ToSingle(columnValue);
                                                break;
                                            case "System.String":
                                                value = columnValue;
                                                break;
                                            case "System.DateTime":
                                            case "System.Nullable`1[System.DateTime]":
                                                value = Convert.ToDateTime(columnValue);
                                                break;
                                            // "1" gives true and "0" gives false without parsing;
                                            // other text goes to Convert.ToBoolean, so "True"
                                            // gives true and unparseable text throws.
                                            case "System.Boolean":
                                            case "System.Nullable`1[System.Boolean]":
                                                // Flag columns hold 1 or 0.
                                                value = columnValue == "1" || (columnValue != "0" && Convert.ToBoolean(columnValue));
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    // A failed conversion or assignment throws before this line
                                    // and is caught below, so only that one property of the row is
                                    // lost.
                                    propertyInfos[i].SetValue(obj, value);
                                }
                                catch (Exception ex)
                                {
                                    // Conversion errors are logged per property, and the rest of
                                    // the row is still mapped.
                                    App.log.Error(ex.Message);
                                    App.log.Error(ex.StackTrace);
                                }
                            }
                            #endregion
                            // Every row read is added, even one whose properties all failed to
                            // convert.
                            result.Add(obj);
                        }
                    }
                }
                catch (SQLiteException er)
                {
                    // A SQLiteException while opening, executing or reading ends the loop, and the
                    // rows already mapped are still returned.
                    App.log.Error(er.Message);
                    App.log.Error(er.StackTrace);
                }
                // The list is empty, never null, when nothing matched or the query failed at once.
                return result;
            }
        }
        #endregion

        #region 排它操作

        /// <summary>
        /// 执行非查询，返回影响行数
        /// </summary>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        /// <param name="cmdText">sql语句</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public int ExecuteNonQuery(int? mode, string cmdText, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection connection = new SQLiteConnection(GetConn(mode)))
            {
                try
                {
                    connection.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(connection))
                    {
                        cmd.CommandText = cmdText;
                        // Callers may pass a null array explicitly; then the command runs without
                        // parameters.
                        if (parameters != null)
                            cmd.Parameters.AddRange(parameters);
                        // The result is the affected-row count for INSERT, UPDATE and DELETE
                        // statements.
                        return cmd.ExecuteNonQuery();
                    }
                }
                catch (SQLiteException er)
                {
                    // Only SQLiteException is caught; other exceptions reach the caller.
                    App.log.Error(er.Message);
                    App.log.Error(er.StackTrace);
                }
                // A logged failure returns 0, the same value as a statement that matched no row.
                return 0;
            }
        }

        /// <summary>
        /// 返回首行首列
        /// </summary>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        /// <param name="cmdText">sql语句</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public object ExecuteScalar(int? mode, string cmdText, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection connection = new SQLiteConnection(GetConn(mode)))
            {
                try
                {
                    connection.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(connection))
                    {
                        cmd.CommandText = cmdText;
                        cmd.Parameters.AddRange(parameters);
                        // Returns the first column of the first row, or null when the query yields
                        // no rows.
                        return cmd.ExecuteScalar();
                    }
                }
                catch (SQLiteException er)
                {
                    App.log.Error(er.Message);
                    App.log.Error(er.StackTrace);
                }
                // Null also marks a logged SQLiteException, so callers cannot tell an error from
                // an empty result.
                return null;
            }
        }
        #endregion

        /// <summary>
        /// 不使用事务依次执行sql语句，单条失败不影响其余语句
        /// </summary>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        /// <param name="models">待执行的sql语句</param>
        /// <returns>执行成功的条数</returns>
        private int ExecWithoutTransaction(int? mode, List<TransModel> models)
        {
            // Counts the statements that completed without a SQLiteException.
            int result = 0;
            using (SQLiteConnection connection = new SQLiteConnection(GetConn(mode)))
            {
                try
                {
                    // If the connection cannot be opened, the outer handler logs it and the result
                    // stays 0.
                    connection.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(connection))
                    {
                        // All statements share one command object, so its text and parameters are
                        // replaced on each step.
                        foreach (TransModel m in models)
                        {
                            try
                            {
                                cmd.CommandText = m.Sql;
                                // Clearing is needed because the command is reused: a statement
                                // with three parameters followed by one with two would otherwise
                                // keep the first statement's extra parameter.
                                cmd.Parameters.Clear();
                                if (m.SqLiteParameters != null)
                                    cmd.Parameters.AddRange(m.SqLiteParameters);
                                // Without a transaction, SQLite commits each statement as soon as
                                // it runs, so a later failure cannot undo an earlier success.
                                cmd.ExecuteNonQuery();
                                // Incremented only after success, so two good statements and one
                                // failed statement give 2.
                                result++;
                            }
                            catch (SQLiteException er)
                            {
                                App.log.Error(er.Message);
                                App.log.Error(er.StackTrace);
                            }
                        }
                    }
                }
                catch (SQLiteException er)
                {
                    // Reached only when opening the connection or creating the command fails; no
                    // statement has run.
                    App.log.Error(er.Message);
                    App.log.Error(er.StackTrace);
                }
            }
            // The count is of statements, not rows, so a DELETE that emptied many rows still adds
            // only 1.
            return result;
        }

        /// <summary>
        ///  根据对象创建insert语句
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns></returns>
         private object[] GenerateInsertSql(object obj)
        {
            // Builds the column list and the matching placeholder list in step, each with a
            // trailing comma that is trimmed at the end.
            string colString = "";
            string valueString = "";
            Type type = obj.GetType();
            // The type must carry a ByTable attribute; FindByTable returns null otherwise and
            // reading Table then throws a NullReferenceException, which the SQLiteException
            // handlers do not catch.
            string tableName = FindByTable(type.GetCustomAttributes(false)).Table;
            PropertyInfo[] tProperties = type.GetProperties();
            // The index rises only for included columns, so placeholders run @p0, @p1 and so on
            // with no gaps.
            int index = 0;
            List<SQLiteParameter> values = new List<SQLiteParameter>();
            foreach (PropertyInfo info in tProperties)
            {
                object[] attrs = info.GetCustomAttributes(false);
                if (attrs.Length > 0)
                {
                    ByTable byTable = FindByTable(attrs);
                    // Properties marked IgnoreAdd never appear in the INSERT, so the database
                    // defaults apply to their columns.
                    if (byTable == null || byTable.IgnoreAdd)
                    {
                        continue;
                    }
                    object value = info.GetValue(obj, null);
                    // Null values are left out, so the column takes its database default rather
                    // than an explicit NULL.
                    if (value == null)
                    {
                        continue;
                    }
                    colString += byTable.Column + ",";
                    // DateTime values are stored as text in "yyyy-MM-dd HH:mm:ss" form, so any
                    // fractions of a second are dropped.
                    if (value is DateTime)
                    {
                        valueString = valueString + "@p" + index + ",";
                        // The DateTime becomes text before it is bound, so it matches the format
                        // GenerateUpdateSql writes and the format Query reads back with
                        // Convert.ToDateTime.
                        values.Add(new SQLiteParameter("@p" + index, ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss")));
                        index++;
                    }
                    else
                    {
                        valueString = valueString + "@p" + index + ",";
                        values.Add(new SQLiteParameter("@p" + index, value));
                        index++;
                    }
                }
            }
            // No included column means there is no SQL to run, and callers treat the null result
            // as nothing to insert.
            if (colString.Length > 0)
            {
                // Removes the single trailing comma from both lists.
                colString = colString.Substring(0, colString.Length - 1);
                valueString = valueString.Substring(0, valueString.Length - 1);
                // For a type mapped to t_product with id "a1", product_name null and px 3, this
                // gives "insert into t_product(id,px) values(@p0,@p1)" with @p0 bound to "a1" and
                // @p1 to 3.
                return new object[] { string.Format("insert into {0}({1}) values({2})", tableName, colString, valueString), values.ToArray() };
            }
            // Callers receive null and write nothing.
            return null;
        }

        /// <summary>
        /// 根据对象创建update语句
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns></returns>
        private object[] GenerateUpdateSql(object obj)
        {
            Type type = obj.GetType();
            // As with inserts, the type itself must carry ByTable, or reading Table throws.
            string tableName = FindByTable(type.GetCustomAttributes(false)).Table;
            PropertyInfo[] tProperties = type.GetProperties();
            string condition = "";
            string colString = "";
            int index = 0;
            List<SQLiteParameter> values = new List<SQLiteParameter>();
            foreach (PropertyInfo info in tProperties)
            {
                object[] attrs = info.GetCustomAttributes(false);
                if (attrs.Length > 0)
                {
                    ByTable byTable = FindByTable(attrs);
                    // The IgnoreUpdate test comes before the key test, so a key property marked
                    // IgnoreUpdate is left out of the WHERE as well.
                    if (byTable == null || byTable.IgnoreUpdate)
                    {
                        continue;
                    }
                    object value = info.GetValue(obj, null);

                    // Key properties go into the WHERE and all other properties into the SET; both
                    // use the same placeholder counter, in property order.
                    if (byTable.PrimaryKey)
                    {
                        // A null key stops the whole statement, so an UPDATE is never issued
                        // without its key condition.
                        if (value == null)
                        {
                            return null;
                        }
                        // Key values are bound as they are, without the DateTime formatting
                        // applied to SET values.
                        condition += byTable.Column + "=@p" + index + " and ";
                        values.Add(new SQLiteParameter("@p" + index, value));
                        index++;
                    }
                    else
                    {
                        // Null non-key values are skipped, so this method can never set a column
                        // to NULL.
                        if (value == null)
                        {
                            continue;
                        }
                        // Same text form as inserts, so dates written by updates and by inserts
                        // compare alike.
                        if (value is DateTime)
                        {
                            colString = colString + byTable.Column + "=@p" + index + ",";
                            values.Add(new SQLiteParameter("@p" + index, ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss")));
                            index++;
                        }
                        else
                        {
                            colString = colString + byTable.Column + "=@p" + index + ",";
                            values.Add(new SQLiteParameter("@p" + index, value));
                            index++;
                        }
                    }
                }
            }
            // Both parts must be present: a key with no other non-null value, or values with no
            // key, give null.
            if (colString.Length > 0 && condition.Length > 0)
            {
                colString = colString.Substring(0, colString.Length - 1);
                // Removing 5 characters strips the final " and " (space, "and", space) from the
                // condition.
                condition = condition.Substring(0, condition.Length - 5);
                // With key id "a1" and product_name "x", in that order: "update t_product set
                // product_name=@p1 where id=@p0", binding @p0 to "a1" and @p1 to "x".
                return new object[] { string.Format("update {0} set {1} where {2}", tableName, colString, condition), values.ToArray() };
            }
            return null;
        }

        /// <summary>
        /// 根据对象创建delete语句
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns></returns>
        private object[] GenerateDeleteSql(object obj)
        {
            // Only key properties matter here; each is ANDed into the condition.
            Type type = obj.GetType();
            string tableName = FindByTable(type.GetCustomAttributes(false)).Table;
            PropertyInfo[] tProperties = type.GetProperties();
            string condition = "";
            List<SQLiteParameter> values = new List<SQLiteParameter>();
            int index = 0;
            foreach (PropertyInfo info in tProperties)
            {
                object[] attrs = info.GetCustomAttributes(false);
                if (attrs.Length > 0)
                {
                    ByTable byTable = FindByTable(attrs);
                    // Properties without ByTable or not marked PrimaryKey are ignored.
                    if (byTable == null || !byTable.PrimaryKey)
                    {
                        continue;
                    }
                    object value = info.GetValue(obj, null);
                    // Any null key part abandons the delete.
                    if (value == null)
                    {
                        return null;
                    }
                    condition += byTable.Column + "=@p" + index + " and ";
                    values.Add(new SQLiteParameter("@p" + index, value));
                    index++;
                }
            }
            // A type with no key property yields null, so this method never builds a DELETE
            // without a WHERE.
            if (condition.Length > 0)
            {
                condition = condition.Substring(0, condition.Length - 5);
                // A key id of "a1" on a type mapped to t_vip gives "delete from t_vip where
                // id=@p0".
                return new object[] { string.Format("delete from {0} where {1}", tableName, condition), values.ToArray() };
            }
            // Callers treat null as nothing to delete.
            return null;
        }
        /// <summary>
        /// 判断对象是否存在（判断依据ID有没有被赋值，然后采用SELECT count(1)方式获取行数判断）
        /// </summary>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        /// <param name="obj">对象实例</param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private bool CheckIfExist(int? mode, object obj, SQLiteCommand cmd)
        {
            // Decides between insert and update by counting rows whose key columns equal the
            // object's key values.
            Type type = obj.GetType();
            string tableName = FindByTable(type.GetCustomAttributes(false)).Table;
            PropertyInfo[] tProperties = type.GetProperties();
            string condition = "";
            List<SQLiteParameter> values = new List<SQLiteParameter>();
            int index = 0;
            foreach (PropertyInfo info in tProperties)
            {
                object[] attrs = info.GetCustomAttributes(false);
                if (attrs.Length > 0)
                {
                    ByTable byTable = FindByTable(attrs);
                    // Only key properties take part; other properties do not affect the check.
                    if (byTable != null && byTable.PrimaryKey)
                    {
                        object value = info.GetValue(obj, null);
                        // An unset key means the object is treated as new and goes to
                        // GenerateInsertSql.
                        if (value == null || value == (object)"")
                        {
                            return false;
                        }
                        condition += byTable.Column + "=@p" + index + " and ";
                        values.Add(new SQLiteParameter("@p" + index, value));
                        index++;
                    }
                }
            }
            if (condition.Length > 0)
            {
                condition = condition.Substring(0, condition.Length - 5);
                // The text placed on the passed command is not executed here.
                cmd.CommandText = string.Format("select count(1) from {0} where {1}", tableName, condition);
                // The count runs through ExecuteScalar, which opens its own connection to the same
                // mode's database.
                object ret = ExecuteScalar(mode, string.Format("select count(1) from {0} where {1}", tableName, condition), values.ToArray());
                // SQLite returns count(1) as a 64-bit integer; a null from a logged failure counts
                // as 0, so the object is then treated as new and an insert is tried.
                long count = ret != null ? (long)ret : 0;
                return count > 0;
            }
            // A type with no key property is always treated as new.
            return false;
        }

        /// <summary>
        ///  插入或更新
        /// </summary>
        /// <param name="mode">1 售货端数据库 2 柜台端数据库</param>
        /// <param name="obj">对象实例</param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private int DoInsertOrUpdate(int? mode, object obj, SQLiteCommand cmd)
        {
            object[] p = null;
            // True sends the object to the update path, false to the insert path.
            if (CheckIfExist( mode,  obj,  cmd))
            {//更新
                p = GenerateUpdateSql(obj);
            }
            else
            {//新增
                p = GenerateInsertSql(obj);
            }
            // No SQL from the chosen generator means nothing is written, and 0 is returned.
            if (p == null)
            {
                return 0;
            }
            // The write opens its own connection through ExecuteNonQuery rather than using the
            // command passed in.
            return ExecuteNonQuery(mode, (string)p[0], (SQLiteParameter[])p[1]);
        }

        /// <summary>
        /// 过滤属性里的ByTable特性
        /// </summary>
        /// <param name="attr">属性对象</param>
        /// <returns></returns>
        private ByTable FindByTable(object[] attr)
        {
            // A null or empty attribute array gives null immediately.
            if (attr != null && attr.Length > 0)
            {
                foreach (object obj in attr)
                {
                    // The first ByTable found wins; other attribute types are passed over.
                    if (obj is ByTable)
                    {
                        return obj as ByTable;
                    }
                }
            }
            // Null tells callers the member is not mapped; at type level, the callers above read
            // Table without checking, so they throw on it.
            return null;
        }
    }
}
