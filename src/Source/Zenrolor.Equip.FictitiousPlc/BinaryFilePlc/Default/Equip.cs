/*
 * Simulates a device whose memory is a jagged int array kept in a serialized binary file. Open
 * loads the whole array once. Read serves values from the in-memory copy, and first reloads it
 * whenever the file's last-write time has changed. Write updates the copy and then serializes the
 * entire array back to the file. Open and Read set State to their outcome. Close only clears
 * flags, so the next call reloads from disk.
 */
using System;
using Zenrolor.Equips;
using System.IO;
using Zenrolor.Basic;
using ICSharpCode.Core;

namespace Zenrolor.Equip.FictitiousPlc.BinaryFilePlc.Default
{
    /// <summary>
    /// 二进制文件方式模拟设备
    /// </summary>
    public class Equip : BaseEquip
    {
        /// <summary>
        /// 内部缓存，二维数组，与设备块对应
        /// </summary>
        int[][] _data;

        /// <summary>
        /// Set only after a successful load. While it is true, Open returns true at once without
        /// touching the file or State.
        /// </summary>
        bool _isOpen = false;

        public override bool Open()
        {
            if (_isOpen)
            {
                return true;
            }
            // State is cleared first, so a missing or unreadable file leaves the device reported
            // as offline.
            this.State = false;
            if (File.Exists(BinaryFileHelper.Instance.FilePath))
            {
                try
                {
                    _data = SerializeHandler.Deserialize<int[][]>(BinaryFileHelper.Instance.FilePath);
                    // Recording the file timestamp at load time lets Read detect later changes to
                    // the file.
                    _lastWriteTime = GetLastWriteDate();
                    this.State = true;
                    _isOpen = true;
                }
                catch (Exception ex)
                {
                    this.State = false;
                    LoggingService.Error(string.Format("打开二进制文件{0}设备失败:{1}", BinaryFileHelper.Instance.FilePath, ex.Message));
                }
            }
            else
            {
                this.State = false;
                LoggingService.Error(string.Format("二进制文件设备不存在:{0}!", BinaryFileHelper.Instance.FilePath));
            }
            return this.State;
        }

        /// <summary>
        /// Timestamp of the file when _data was last loaded; Read compares it with the current
        /// value to decide whether to reload.
        /// </summary>
        private DateTime _lastWriteTime = DateTime.Now;

        public override bool Read(string block, int start, int len, out object[] buff)
        {
            bool ret = false;
            // buff always has len slots, even when the read then fails.
            buff = new object[len];
            try
            {
                if (!this.Open())
                    return false;
                
                // Any change in last-write time causes the whole file to be deserialized again
                // before the values are copied. This includes a rewrite by this device's own
                // Write.
                if(_lastWriteTime!=GetLastWriteDate())
                {
                    _data = SerializeHandler.Deserialize<int[][]>(BinaryFileHelper.Instance.FilePath);
                    _lastWriteTime = GetLastWriteDate();
                }
                
                int iBlock = 0;
                // block is a numeric string that indexes the outer array, so "2" selects _data[2].
                if (int.TryParse(block, out iBlock))
                {
                    // Example: a block holding 100 ints with start 95 and len 5 passes (100 <=
                    // 100) and copies indexes 95 to 99; len 6 fails and is logged.
                    if ((start + len) <= _data[iBlock].Length)
                    {
                        for (int i = start; i < (start + len); i++)
                        {
                            buff[i - start] = _data[iBlock][i];
                        }
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                        LoggingService.Error(string.Format("读设备块的长度不够，块号:{0}，起始字:{1}，长度:{2}", block, start, len));
                    }
                }
                else
                {
                    ret = false;
                    LoggingService.Error(string.Format("读设备块不存在，块号:{0}", block));
                }
                this.State = ret;
                return ret;
            }
            catch (Exception ex)
            {
                LoggingService.Error(string.Format("读取二进制文件设备变量失败!-({0})", ex.Message));
                this.State = false;
                return false;
            }
        }

        public override bool Write(int block, int start, object[] buff)
        {
            bool ret = false;
            try
            {
                if (!this.Open())
                    return false;
                int val;
                // Here the block number is checked against the number of blocks before it is used
                // as an index.
                if (block < _data.Length)
                {
                    if ((start + buff.Length) <= _data[block].Length)
                    {
                        for (int i = start; i < (start + buff.Length); i++)
                        {
                            val = 0;
                            // Each element is converted through its string form. An element that
                            // does not parse as an int leaves the stored value unchanged without
                            // failing the write, so "12" stores 12 but "1.5" is skipped.
                            if (int.TryParse(buff[i - start].ToString(), out val))
                                _data[block][i] = val;
                        }
                        // The full array is written back on every call. This changes the file's
                        // timestamp, so the next Read reloads it.
                        SerializeHandler.Serialize<int[][]>(_data, BinaryFileHelper.Instance.FilePath);
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                        LoggingService.Error(string.Format("写设备块的长度不够，块号:{0}，起始字:{1}，长度:{2}", block, start, buff.Length));
                    }
                }
                else
                {
                    ret = false;
                    LoggingService.Error(string.Format("写设备块不存在，块号:{0}", block));
                }

                // Apart from the call to Open, Write leaves State unchanged whether it succeeds or
                // fails.
                return ret;
            }
            catch (Exception ex)
            {
                LoggingService.Error(string.Format("写入二进制文件设备变量失败!-({0})", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Only resets the flags. _data is kept, but the next Open replaces it with a fresh load.
        /// </summary>
        public override void Close()
        {
            this.State = false;
            _isOpen = false;
        }

        /// <summary>
        /// 取得最后一次写入时间
        /// </summary>
        /// <returns></returns>
        private DateTime GetLastWriteDate()
        {
            // FileInfo reports LastWriteTime in local time.
            FileInfo file = new FileInfo(BinaryFileHelper.Instance.FilePath);
            return file.LastWriteTime;
        }
    }
}
