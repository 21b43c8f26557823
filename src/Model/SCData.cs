/*
 * Keeps a two-level tree of shortcuts: the top-level entries are groups, and each group holds
 * shortcuts that may be folders with their own children. A flat Guid dictionary sits beside the
 * tree for lookup, search and hotkey grouping. A separate list holds hotkey-only shortcuts. Load
 * decodes the whole file with Encrypt.DeCode, parses the XML, then decodes each encoded attribute.
 * Save runs ToString, encodes the result, writes it, and only then clears and rebuilds the
 * dictionary from the tree. Code that edits the tree must call Save, RebuildDic or DicAdd before
 * Search or the Guid indexer can see the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;
using VStart.Common;

namespace VStart.Model {
    /// <summary>
    /// 快捷数据源类型
    /// </summary>

    public class SCData : List<Shortcut> {
        /// <summary>
        /// 用于快捷检索的字典
        /// </summary>
        private Dictionary<Guid, Shortcut> dic;

        /// <summary>
        /// 文件名
        /// </summary>
        private String fileName;

        /// <summary>
        /// 版本号
        /// </summary>
        private readonly int version;

        /// <summary>
        /// 最后修改时间
        /// </summary>
        private String time;

        /// <summary>
        /// 热键集合
        /// </summary>
        private List<Shortcut> hotKeyList;

        #region 公共属性
        /// <summary>
        /// 热键序列
        /// </summary>
        public List<Shortcut> HotKeyList { get => hotKeyList; set => hotKeyList = value; }

        /// <summary>
        /// 取热键
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public Shortcut HotKeyItem(Guid ID)
        {
            // Linear scan of the hotkey-only list, not the dictionary; the first entry with a
            // matching ID wins, and null means there was no match.
            foreach (Shortcut item in HotKeyList)
            {
                if (item.ID == ID)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 构造类型
        /// </summary>
        public SCData()
        {
            // Version is fixed at 1 and the time gets the current clock. The file name stays
            // empty, so a plain Save() only reaches the catch-and-log path until Load or
            // Save(path) supplies a path.
            dic = new Dictionary<Guid, Shortcut>();
            fileName = "";
            version = 1;
            time = "";
            HotKeyList = new List<Shortcut>();
            dic = new Dictionary<Guid, Shortcut>();
            UpdateTime();
        }

        /// <summary>
        /// 构造类型(指定的XML文件)
        /// </summary>
        /// <param name="FileName">指定的XML文件</param>
        public SCData(string FileName)
        {
            // UpdateTime is not called here, so the time comes from the file's LastModifyTime, or
            // stays empty if the file is empty.
            dic = new Dictionary<Guid, Shortcut>();
            fileName = "";
            version = 1;
            time = "";
            HotKeyList = new List<Shortcut>();
            dic = new Dictionary<Guid, Shortcut>();
            Load(FileName);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 创建一个默认的根
        /// </summary>
        private void InitDefRoot()
        {
            // Called when the file is missing; it adds one default group named from the resource
            // key and saves it, so the file exists after the first Load.
            Add(new Shortcut(VStart.Common.My.Res("Main.All.Desktop")));
            this.Save();
        }

        /// <summary>
        /// 取结点的快捷信息
        /// </summary>
        /// <param name="classList">快捷(系点)</param>
        /// <returns>快捷(含未加密的名称、地址)</returns>
        private Shortcut GetXmlData(XmlNode classList)
        {
            // new Guid throws FormatException when the ID attribute is missing, because StrNode
            // returns an empty string. Load catches it and keeps whatever was added before the
            // failure.
            Shortcut item = new Shortcut(
                new Guid(StrNode(classList, "ID")),
                Encrypt.DeCode(StrNode(classList, "Name")),
                Encrypt.DeCode(StrNode(classList, "Url")),
                Encrypt.DeCode(StrNode(classList, "Icon"))
            );
            item.Root = this;
            item.Parameter = Encrypt.DeCode(StrNode(classList, "Parameter"));
            item.Startup = Encrypt.DeCode(StrNode(classList, "Startup"));
            item.Hotkey = Encrypt.DeCode(StrNode(classList, "Hotkey"));
            item.Tag = Encrypt.DeCode(StrNode(classList, "Tag"));
            item.ForeColor = StrNode(classList, "ForeColor");
            item.Password = StrNode(classList, "Password");//显示时密文
            // Optional, IsFolder, ForeColor and Password are stored unencoded, unlike the text
            // fields above.
            item.Optional = VStart.Common.My.Eq(StrNode(classList, "Optional"), "true");
            // Children are read only when IsFolder is set, which matches GetShortcut writing
            // children only for folders.
            if (VStart.Common.My.Eq(StrNode(classList, "IsFolder"), "true"))
            {
                item.IsFolder = true;
                foreach (XmlNode node in classList.ChildNodes)
                {
                    item.Add(GetXmlData(node));
                }
            }
            return item;
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public void Save()
        {
            // Uses the path from the last Load or Save(path) call.
            this.Save(fileName);
        }

        /// <summary>
        /// 查询快捷目录(不包含文件夹)
        /// </summary>
        /// <param name="text">查询文本</param>
        /// <param name="count">查询数量</param>
        /// <returns>快捷目录</returns>
        public List<Shortcut> Search(String text, int count)
        {
            // Runs three passes over the dictionary, for exact, prefix and then substring matches,
            // so better matches come first. Folders are skipped, as are items under a locked
            // password; see InPWPath. Inside each pass the order is the dictionary's enumeration
            // order.
            int index = 0;
            List<Shortcut> ret = new List<Shortcut>();
            Hashtable guids = new Hashtable();
            // Matching is case-insensitive because both sides are lowered. A null text throws
            // here.
            text = text.ToLower();
            int len = text.Length;

            //四 全等
            foreach (KeyValuePair<Guid, Shortcut> keyVal in dic)
            {
                if ((!keyVal.Value.IsFolder))
                {
                    String itemText = keyVal.Value.Name.ToLower();
                    if (itemText.Equals(text) && !InPWPath(keyVal.Key))
                    {
                        ret.Add(keyVal.Value);
                        guids.Add(keyVal.Key, null);
                        index++;
                    }
                }
                // The limit is checked after every entry, matched or not. A count of 0 or less
                // therefore returns after the first entry with at most one item.
                if (index >= count)
                {
                    return ret;
                }
            }

            //三 匹配
            foreach (KeyValuePair<Guid, Shortcut> keyVal in dic)
            {
                // The guids table stops an item found in an earlier pass from being added again.
                if ((!guids.ContainsKey(keyVal.Key)) && (!keyVal.Value.IsFolder))
                {
                    String itemText = keyVal.Value.Name.ToLower();
                    // The name must be strictly longer than the text; equal names were already
                    // taken in the exact pass. Example: for text "no", "notepad" matches here,
                    // while "snow" waits for the next pass.
                    if ((itemText.Length > len)
                        && (itemText.Substring(0, len).Equals(text))
                        && !InPWPath(keyVal.Key))
                    {
                        ret.Add(keyVal.Value);
                        guids.Add(keyVal.Key, null);
                        index++;
                    }
                }
                if (index >= count)
                {
                    return ret;
                }
            }

            //二 包含
            foreach (KeyValuePair<Guid, Shortcut> keyVal in dic)
            {
                if ((!guids.ContainsKey(keyVal.Key)) && (!keyVal.Value.IsFolder))
                {
                    String itemText = keyVal.Value.Name.ToLower();
                    // Also matches against the GetPY.GetPYString form of the name, so text can hit
                    // that form even when the plain name does not contain it.
                    if (itemText.Contains(text) || GetPY.GetPYString(itemText).Contains(text))
                    {
                        if (!InPWPath(keyVal.Key))
                        {
                            ret.Add(keyVal.Value);
                            guids.Add(keyVal.Key, null);
                            index++;
                        }
                    }
                }
                if (index >= count)
                {
                    return ret;
                }
            }
            return ret;
        }

        /// <summary>
        /// 在字典中加入一个快捷
        /// </summary>
        /// <param name="item">一个快捷</param>
        public void DicAdd(Shortcut item)
        {
            // A duplicate ID is ignored and the first registration is kept. Only the item itself
            // is added, not its children.
            if (!dic.ContainsKey(item.ID))
            {
                dic.Add(item.ID, item);
            }
        }

        /// <summary>
        /// 从字典中移除一个快捷
        /// </summary>
        /// <param name="ID">快捷ID</param>
        public void DicRemove(Guid ID)
        {
            // IDs that are not registered are skipped, both here and for children reached by
            // recursion.
            if (dic.ContainsKey(ID))
            {
                // A folder's descendants leave with it.
                foreach (Shortcut sub in dic[ID])
                {
                    DicRemove(sub.ID);
                }
                dic.Remove(ID);
            }
        }

        /// <summary>
        /// 清除字典
        /// </summary>
        public void DicClear()
        {
            dic.Clear();
        }

        /// <summary>
        /// 取所有快捷项目
        /// </summary>
        public List<Shortcut> AllItems()
        {
            // A snapshot of the dictionary values. After Save this covers every descendant of the
            // groups but not the group entries themselves, and it excludes the hotkey-only list.
            List<Shortcut> list = new List<Shortcut>();
            foreach (KeyValuePair<Guid, Shortcut> keyVal in dic)
            {
                list.Add(keyVal.Value);
            }
            return list;
        }

        /// <summary>
        /// 取具有热键的所有子项目
        /// </summary>
        public Dictionary<string, List<Shortcut>> AllHotkeyItems()
        {
            // This local shadows the field, so the field is reached through this.dic below.
            Dictionary<string, List<Shortcut>> dic = new Dictionary<string, List<Shortcut>>();
            foreach (KeyValuePair<Guid, Shortcut> keyVal in this.dic)
            {
                var shortcut = keyVal.Value;
                var key = shortcut.Hotkey;
                // Items with no hotkey are left out; items that share a hotkey string go into the
                // same list.
                if (!string.IsNullOrEmpty(key))
                {
                    List<Shortcut> arr = null;
                    if (dic.ContainsKey(key))
                    {
                        arr = dic[key];
                    }
                    else
                    {
                        arr = new List<Shortcut>();
                        dic.Add(key, arr);
                    }
                    arr.Add(shortcut);
                }
            }
            // Hotkey-only entries are added without the emptiness check used above, so an empty
            // Hotkey is grouped under the empty string.
            foreach (Shortcut hotItem in HotKeyList)
            {
                List<Shortcut> arr = null;
                if (dic.ContainsKey(hotItem.Hotkey))
                {
                    arr = dic[hotItem.Hotkey];
                }
                else
                {
                    arr = new List<Shortcut>();
                    dic.Add(hotItem.Hotkey, arr);
                }
                arr.Add(hotItem);
            }
            return dic;
        }

        /// <summary>
        /// 重构字典
        /// </summary>
        public void RebuildDic(List<Shortcut> scs)
        {
            // Adds only IDs that are not already present and never clears. Save clears the
            // dictionary before calling this for each group. It recurses only into folders.
            foreach (var shortcut in scs)
            {
                if (!dic.ContainsKey(shortcut.ID))
                {
                    dic.Add(shortcut.ID, shortcut);
                }
                if (shortcut.IsFolder)
                {
                    RebuildDic(shortcut);
                }
            }
        }

        /// <summary>
        /// 取字典中的数据
        /// </summary>
        public Shortcut this[Guid ID]
        {
            get
            {
                // Reads only the dictionary, not the tree, so an item added to the tree but not
                // yet registered returns null.
                if (dic.ContainsKey(ID))
                {
                    return dic[ID];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 重置加载数据
        /// </summary>
        /// <param name="FileName">快捷数据源</param>
        public void Load(string FileName)
        {
            try
            {
                // Existing items are not cleared first, so loading into a filled instance appends
                // groups and hotkey entries.
                fileName = FileName;
                if (!File.Exists(fileName))
                {
                    InitDefRoot();
                    return;
                }
                // The whole file is one encoded string, which Encrypt.DeCode turns into XML text
                // below.
                StreamReader sr = new StreamReader(fileName, Encoding.UTF8);
                string xmlStr = sr.ReadToEnd();
                // An empty file loads nothing and leaves the time empty.
                if (string.IsNullOrEmpty(xmlStr))
                {
                    sr.Close();
                    return;
                }
                sr.Close();
                xmlStr = Encrypt.DeCode(xmlStr);
                XmlDocument xml = new XmlDocument();
                // A null resolver stops XmlDocument from fetching external DTDs or entities while
                // parsing.
                xml.XmlResolver = null;
                xml.LoadXml(xmlStr);
                // ToString writes no XML declaration, so the first child is the VStart root
                // element.
                XmlNode xmlNode = xml.ChildNodes[0];
                //最后修改时间
                time = StrNode(xmlNode.SelectSingleNode("LastModifyTime"));
                //ClassList
                XmlNodeList list = xmlNode.SelectNodes("ClassList/Class");
                foreach (XmlNode classList in list)
                {
                    // Group elements carry no ID attribute, so the ID the name constructor gives a
                    // group is new on every load.
                    Shortcut item = new Shortcut(StrNode(classList, "Name"));
                    // bool.ToString wrote "True" or "False", so lowering before the comparison is
                    // what makes a saved folder read back as a folder.
                    item.IsFolder = (StrNode(classList, "IsFolder").ToLower()).Equals("true");
                    item.Icon = StrNode(classList, "Icon");
                    item.Password = StrNode(classList, "Password");
                    item.Root = this;
                    foreach (XmlNode node in classList.SelectNodes("Shortcut"))
                    {
                        Shortcut shortcut = GetXmlData(node);
                        item.Add(shortcut);
                    }
                    Add(item);
                }
                //HotKeyList
                {
                    // A file without a HotKeyList element leaves the hotkey-only list empty.
                    XmlNode node = xmlNode.SelectSingleNode("HotKeyList");
                    if (node != null)
                    {
                        foreach (XmlNode classList in node.SelectNodes("Shortcut"))
                        {
                            Shortcut shortcut = GetXmlData(classList);
                            HotKeyList.Add(shortcut);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any failure is only logged. Groups parsed before the failure stay in the list.
                Log.Error(e.ToString());
            }
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="File"> 快捷数据源文件</param>
        public void Save(String File)
        {
            try
            {
                // The path is stored before writing, so a later Save() reuses it even if this
                // write fails.
                fileName = File;
                UpdateTime();
                // The time is refreshed first because ToString writes LastModifyTime into the XML.
                string xmlStr = this.ToString();
                string xmlInfo = Encrypt.EnCode(xmlStr);
                // false means overwrite: the whole file is replaced each time.
                StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8);
                sw.Write(xmlInfo);
                sw.Close();
                //重构数据字典
                dic.Clear();
                // Rebuilt from the tree only, so IDs added through DicAdd that are not in the
                // tree, and the hotkey-only list, drop out of the dictionary. This is skipped if
                // the write throws.
                foreach (Shortcut item in this)
                {
                    this.RebuildDic(item);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
        }

        /// <summary>
        /// 更新时间时间
        /// </summary>
        public void UpdateTime()
        {
            // Local time, 24-hour clock, to the second.
            time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 源数据的XML
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Builds VStart with Version, LastModifyTime, ClassList and HotKeyList children. Load
            // reads that layout back but does not read Version.
            XmlDocument xml = new XmlDocument();
            XmlNode xmlVersion = CreateNode(xml, "VStart");

            //版本
            xmlVersion.AppendChild(CreateNode(xml, "Version", Version.ToString()));

            //最后修改时间
            xmlVersion.AppendChild(CreateNode(xml, "LastModifyTime", LastModifyTime));
            
            //Class list
            XmlNode xmlClassList = CreateNode(xml, "ClassList");
            for (int i = 0; i < this.Count; i++)
            {
                Shortcut item = this[i];
                XmlNode xmlClass = CreateNode(xml, "Class");
                // Group attributes are written unencoded, and Load reads them back unencoded.
                xmlClass.Attributes.Append(CreateAttribute(xml, "Name", item.Name));
                xmlClass.Attributes.Append(CreateAttribute(xml, "Icon", item.Icon));
                xmlClass.Attributes.Append(CreateAttribute(xml, "Password", item.Password));
                xmlClass.Attributes.Append(CreateAttribute(xml, "IsFolder", item.IsFolder.ToString()));

                // Each child of a group goes through GetShortcut, which recurses into folders.
                for (int x = 0; x < item.Count; x++)
                {
                    //shortcut sub items
                    Shortcut cell = item[x];
                    XmlNode xmlShortcut = GetShortcut(xml, cell);
                    xmlClass.AppendChild(xmlShortcut);
                }
                xmlClassList.AppendChild(xmlClass);
            }
            xmlVersion.AppendChild(xmlClassList);

            //热键
            XmlNode hotKeyList = CreateNode(xml, "HotKeyList");
            // Hotkey-only entries use the same element layout as tree shortcuts, so Load parses
            // both with GetXmlData.
            for (int i = 0; i < HotKeyList.Count; i++)
            {
                Shortcut hot = HotKeyList[i];
                XmlNode xmlShortcut = GetShortcut(xml, hot);
                hotKeyList.AppendChild(xmlShortcut);
            }
            xmlVersion.AppendChild(hotKeyList);

            xml.AppendChild(xmlVersion);
            // OuterXml of a document holding only the root element; this is the text Save encodes.
            return xml.OuterXml;
        }

        /// <summary>
        /// 取快捷项(该项可能为文件夹)
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private XmlNode GetShortcut(XmlDocument xml, Shortcut item)
        {
            // Field-for-field the inverse of GetXmlData: the fields encoded here are the ones
            // decoded there.
            XmlNode xmlShortcut = CreateNode(xml, "Shortcut");
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "ID", item.ID.ToString()));
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "Name", Encrypt.EnCode(item.Name)));
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "Url", Encrypt.EnCode(item.Url)));
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "Icon", Encrypt.EnCode(item.Icon)));
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "Parameter", Encrypt.EnCode(item.Parameter)));
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "Startup", Encrypt.EnCode(item.Startup)));
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "Hotkey", Encrypt.EnCode(item.Hotkey)));
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "Tag", Encrypt.EnCode(item.Tag)));
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "ForeColor", item.ForeColor));
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "Password", item.Password));
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "Optional", item.Optional.ToString()));
            xmlShortcut.Attributes.Append(CreateAttribute(xml, "IsFolder", item.IsFolder.ToString()));
            // A non-folder's children are not written, so they would not survive a save and load.
            if (item.IsFolder)
            {
                foreach (var sub in item)
                {
                    xmlShortcut.AppendChild(GetShortcut(xml, sub));
                }
            }
            return xmlShortcut;
        }

        /// <summary>
        /// 创建节点(含value)
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static XmlNode CreateNode(XmlDocument xml, string name, string value)
        {
            XmlNode xmlNode = xml.CreateNode(XmlNodeType.Element, name, "");
            xmlNode.InnerText = value;
            return xmlNode;
        }

        /// <summary>
        /// 创建节点
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static XmlNode CreateNode(XmlDocument xml, string name)
        {
            XmlNode xmlNode = xml.CreateNode(XmlNodeType.Element, name, "");
            return xmlNode;
        }

        /// <summary>
        /// 创建attribute
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static XmlAttribute CreateAttribute(XmlDocument xml, string name, string value)
        {
            XmlAttribute attribute = xml.CreateAttribute(name);
            // Null values become empty attributes, which StrNode reads back as empty strings.
            attribute.Value = value == null ? "" : value;
            return attribute;
        }

        /// <summary>
        /// 取节点值
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static string StrNode(XmlNode node)
        {
            // A missing element reads as an empty string rather than throwing.
            return node == null ? "" : node.InnerText;
        }

        /// <summary>
        /// 取结点的属性值
        /// </summary>
        /// <param name="node"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string StrNode(XmlNode node, string name)
        {
            // A missing node or attribute reads as an empty string, so absent fields load as
            // empty.
            if (node == null)
            {
                return "";
            }
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
            {
                return "";
            }
            return attribute.Value;
        }

        /// <summary>
        /// 快捷数据源的版本
        /// </summary>
        public int Version
        {
            get => version;
        }

        /// <summary>
        /// 最后修改时间
        /// </summary>
        public string LastModifyTime
        {
            get => time;
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get => fileName;
        }

        /// <summary>
        /// 容器内加入一项
        /// </summary>
        /// <param name="item">加入项</param>
        public new void Add(Shortcut item)
        {
            // This hides List.Add rather than overriding it, so an Add made through a
            // List<Shortcut> reference skips setting Root.
            base.Add(item);
            item.Root = this;
        }

        /// <summary>
        /// 插入一项
        /// </summary>
        /// <param name="index">项序</param>
        /// <param name="item">插入项</param>
        public new void Insert(int index, Shortcut item)
        {
            base.Insert(index, item);
            item.Root = this;
        }

        /// <summary>
        /// 清空
        /// </summary>
        public new void Clear()
        {
            // Like RemoveAt below, this changes only the list and leaves the dictionary entries in
            // place until the next Save.
            base.Clear();
        }

        /// <summary>
        /// 删除项
        /// </summary>
        /// <param name="index">Dex</param>
        public new void RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        /// <summary>
        /// 项的Class结构路径是否存在Url密码
        /// </summary>
        /// <param name="ID">项ID</param>
        /// <returns>true or false</returns>
        public bool InPWPath(Guid ID)
        {
            // Walks from the group down to the item itself. Any node on the way with a password
            // that is not opened marks the item as hidden. An item that is not in the tree,
            // including a group, returns false.
            Stack<int> stacks = Location(ID);
            if (stacks.Count == 0)
            {
                return false;
            }
            // The top of the stack is the group index. Each further pop is the index one level
            // deeper, ending with the item's own index.
            Shortcut shortcut = this[stacks.Pop()];
            do
            {
                if ((!string.IsNullOrEmpty(shortcut.Password)) && (!shortcut.IsPWOpen))
                {
                    return true;
                }
                if (stacks.Count == 0)
                {
                    break;
                }
                shortcut = shortcut[stacks.Pop()];
            } while (true);
            return false;
        }

        /// <summary>
        /// 取下标(以栈的格式)
        /// </summary>
        /// <param name="ID">GUID</param>
        /// <returns></returns>
        public Stack<int> Location(Guid ID)
        {
            // Indexes are pushed on the way back out of the recursion, so the group index ends on
            // top. Example: an item at this[1][0][2] gives pushes 2, 0, 1, and pops 1, 0, 2.
            Stack<int> stack = new Stack<int>();
            for (int i = 0; i < this.Count; i++)
            {
                Shortcut item = this[i];
                if (FindLocation(ID, item, stack))
                {
                    stack.Push(i);
                    break;
                }
            }
            return stack;
        }

        /// <summary>
        /// 取位置
        /// </summary>
        /// <param name="id">项GUID</param>
        /// <param name="item">仓数据</param>
        /// <param name="stack">下标</param>
        /// <returns></returns>
        private bool FindLocation(Guid id, Shortcut item, Stack<int> stack)
        {
            // Depth-first over the children. A match pushes its own index, and each ancestor
            // pushes its index as the recursion returns true.
            for (int i = 0; i < item.Count; i++)
            {
                Shortcut list = item[i];
                if (list.ID == id)
                {
                    stack.Push(i);
                    return true;
                }
                if (FindLocation(id, list, stack))
                {
                    stack.Push(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 它包含项，则删除所有仓集中的项
        /// </summary>
        /// <param name="ID">项GUID</param>
        public void DeleteInAll(Guid ID)
        {
            // Searches under every group; group entries themselves are never matched. The
            // dictionary is not updated here.
            for (int i = 0; i < Count; i++)
            {
                DeleteItem(ID, this[i]);
            }
        }

        /// <summary>
        /// 删除项
        /// </summary>
        /// <param name="ID">项GUID</param>
        /// <param name="item">仓数据</param>
        private void DeleteItem(Guid ID, Shortcut item)
        {
            // At each level, the first direct match is removed and ends the scan of that level. A
            // match deeper down does not stop the scan of later siblings, so duplicates in
            // different branches can all be removed.
            for (int i = 0; i < item.Count; i++)
            {
                Shortcut list = item[i];
                if (list.ID == ID)
                {
                    item.RemoveAt(i);
                    return;
                }
                if (list.Count > 0)
                {
                    DeleteItem(ID, list);
                }
            }
        }
        #endregion
    }
}
