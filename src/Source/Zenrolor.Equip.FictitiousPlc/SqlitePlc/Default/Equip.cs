/*
 * Simulates a device backed by the default SQLite database. Each block is a row of table NDATA
 * whose DataFileName is "N" plus the block number, and whose DataFile holds the block's values as
 * one comma-separated string. Every read and write gets a new DbHelper from the factory and
 * fetches the row; a write then stores the whole rebuilt string back. The public methods lock on
 * the instance and delegate to the private e-prefixed methods. Exceptions are logged and reported
 * as false.
 */
using System;
using System.Linq;
using System.Text;
using Zenrolor.Equips;

namespace Zenrolor.Equip.FictitiousPlc.SqlitePlc.Default
{
    using Zenrolor.Codd.Session;

    public class Equip : BaseEquip
    {
        /// <summary>
        /// Once true it stays true for the life of the object, because Close does not reset it.
        /// </summary>
        private bool isOpened = false;
        private bool eOpen()
        {
            lock (this)
            {
                if (isOpened)
                {
                    return isOpened;
                }
                DbHelper db = DbHelperFactory.Instance.NewDbHelper();
                if (db == null)
                    return false;
                // The database counts as opened only when this query returns a table name.
                string sql = "select tbl_name from sqlite_master where type='table' limit 1";
                db.CommandText = sql;
                object result = db.ToScalar();
                if (result != null && result != DBNull.Value)
                {
                    isOpened = true;
                }
                return isOpened;
            }
        }

        private bool eRead(string block, int start, int len, out object[] buff)
        {
            // Surrounding spaces are trimmed, so block " 3 " is looked up as row "N3".
            string _block = "N"+block.Trim();
            buff = new object[len];
            DbHelper db = DbHelperFactory.Instance.NewDbHelper();
            string sql = "SELECT DataFile FROM NDATA WHERE DataFileName=@DataFileName";
            db.CommandText = sql;
            db.ClearParameter();
            db.AddParameter("@DataFileName", _block);
            object result = db.ToScalar();
            if (result == null || result == DBNull.Value)
            {
                return false;
            }
            else
            {
                // Example: DataFile "10,20,30,40" with start 1 and len 2 gives buff {20, 30}. A
                // start + len beyond the stored count throws, and the public Read logs it.
                string[] arrRes = result.ToString().Split(',');
                for (int i = 0; i < buff.Length; i++)
                {
                    //数据之前总应该为以进制为基础的32位数据格式，存储到SQLITE时统一转换10进制
                    buff[i] = Convert.ToInt32(arrRes[(start + i)]);
                }
            }
            return true;
        }

        /// <summary>
        /// Read-modify-write of the whole row: the current string is fetched, the selected slots
        /// are replaced, and the full list is written back in one UPDATE.
        /// </summary>
        private bool eWrite(int block, int start, object[] buff)
        {
            string _block = "N"+block.ToString();
            DbHelper db = DbHelperFactory.Instance.NewDbHelper();
            string sql = "SELECT DataFile FROM NDATA WHERE DataFileName='" + _block + "'";
            db.CommandText = sql;
            object result = db.ToScalar();
            if (result == null || result == DBNull.Value)
            {
                return false;
            }
            else
            {
                string[] arrRes = result.ToString().Split(',');
                // Example: 4 stored values with start 3 and two new values (3 + 2 > 4) returns
                // false without updating.
                if (arrRes.Length < start + buff.Length)
                    return false;
                for (int i = 0; i < buff.Length; i++)
                {
                    // Values are stored as their ToString text; no numeric conversion happens on
                    // write.
                    arrRes[(start + i)] = buff[i].ToString();
                }
                // Rejoins the items with commas and no trailing separator, so {"10","99","30"}
                // becomes "10,99,30".
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < arrRes.Length; i++)
                {
                    if (i == arrRes.Length - 1)
                    {
                        sb.Append(arrRes[i]);
                    }
                    else
                    {
                        sb.Append(arrRes[i]).Append(",");
                    }
                }
                sql = "UPDATE NDATA SET DataFile=@DataFile WHERE DataFileName=@DataFileName";
                db.CommandType = System.Data.CommandType.Text;
                db.CommandText = sql;
                db.ClearParameter();
                db.AddParameter("@DataFile", sb.ToString());
                db.AddParameter("@DataFileName", _block);
                db.ExecuteNonQuery();

            }
            return true;
        }

        private void eClose()
        {
        }

        /// <summary>
        /// After the first success, eOpen returns true without querying the database again.
        /// </summary>
        public override bool Open()
        {
            lock (this)
            {
                this.State = eOpen();
                return this.State;
            }
        }
        /// <summary>
        /// 模拟SQLITE设备定义数据库中的表名称固定在确定 例如：NDATA DataFileName  DataFile
        /// </summary>
        public override bool Read(string block, int start, int len, out object[] buff)
        {
            lock (this)
            {
                bool ret = false;
                buff = new object[len];
                try
                {
                    // Read does not call Open; it queries the database directly, and its result
                    // overwrites State.
                    ret = this.eRead(block, start, len,out buff);
                    this.State = ret;
                    return ret;
                }
                catch (Exception ex)
                {
                    ICSharpCode.Core.LoggingService<Equip>.Error(string.Format("block={0}, start={1}, len={2} 读取SQLite设备变量失败!-({3})", block, start, len, ex.Message));
                    this.State = false;
                    return false;
                }
            }
        }

        /// <summary>
        /// Write never sets State. A false result covers a missing row, a range that does not fit,
        /// or a logged exception.
        /// </summary>
        public override bool Write(int block, int start, object[] buff)
        {
            lock (this)
            {
                bool ret = false;
                try
                {
                    ret = this.eWrite(block, start, buff);
                    return ret;
                }
                catch (Exception ex)
                {
                    ICSharpCode.Core.LoggingService<Equip>.Error(string.Format("block={0}, start={1}, len={2} 写入SQLite设备变量失败!-({3})", block, start, buff.Length, ex.Message));
                    return false;
                }
            }
        }

        /// <summary>
        /// Clears State only. The opened flag stays set, so a following Open returns true without
        /// checking the database.
        /// </summary>
        public override void Close()
        {
            lock (this)
            {
                this.State = false;
                eClose();
            }
        }
    }
}
