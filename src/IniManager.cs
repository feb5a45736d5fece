/*
 * Loads a localized table of UI strings from an INI file chosen by culture and serves its values
 * by section and key. The constructor picks the file by trying the exact LCID, then a default LCID
 * for the culture's language, then 1033. It parses that file once into a dictionary of sections,
 * each a dictionary of keys to raw string values. Lookups through the indexer or IniData read that
 * dictionary; nothing reloads or writes the file afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using System.Windows;

namespace RennoNia
{
    public class IniManager
    {
        /// <summary>
        /// Returns null instead of throwing when either the section or the key is absent.
        /// </summary>
        public string this[string section, string key]
        {
            get
            {
                Dictionary<string, string> keyValue;
            
                string value;
                if (this._iniData.TryGetValue(section, out keyValue) && 
                    keyValue.TryGetValue(key, out value))
                {
                    return value;
                }
            
                return null;
            }
        }

        /// <summary>
        /// Section names and keys are compared with the default string comparer, so they are
        /// case-sensitive.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _iniData = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Hands out the same dictionary the indexer reads, so changes made through it show up in
        /// later lookups.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> IniData
        {
            get { return this._iniData; }
        }
        
        /// <summary>
        /// 指定フォルダから UI 文字列用の INI ファイルを読み込みます。
        /// StrUI_{LCID}.ini がなければ主言語の LCID のファイル、
        /// それもなければ StrUI_1033.ini を読みます。
        ///
        /// キーへのアクセスはインデクサで行います
        ///     string value = ini["Section", "Key"];
        /// </summary>
        /// <param name="folderPath">INIファイルのあるフォルダの絶対パス</param>
        /// <param name="cultureInfo"> it's default set OS language Setting </param>
        public IniManager(string folderPath, CultureInfo cultureInfo = null)
        {
            if (cultureInfo == null)
            {
                cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            }

            // A trailing backslash is added so file names can be appended directly; a null
            // folderPath throws here.
            if ( ! folderPath.EndsWith("\\"))
            {
                folderPath = folderPath + "\\";
            }

            // For fr-CA (LCID 3084) the order is StrUI_3084.ini, then StrUI_1036.ini for the
            // French primary language, then StrUI_1033.ini.
            string localeFilePath = 
                folderPath + "StrUI_" + cultureInfo.LCID.ToString() + ".ini";

            if ( ! File.Exists(localeFilePath))
            {
                localeFilePath = 
                    folderPath + "StrUI_" + 
                    GetPrimaryLCID(cultureInfo.LCID).ToString() + 
                    ".ini";

                if ( ! File.Exists(localeFilePath))
                {
                    // This last choice is not checked for existence; if it is missing too,
                    // File.ReadAllLines in ReadIniFile throws FileNotFoundException out of the
                    // constructor.
                    localeFilePath = folderPath + "StrUI_1033.ini";
                }
            }

            ReadIniFile(localeFilePath);
        }

        /// <summary>
        /// INIファイルを読み込み、セクションごとの辞書に格納します。
        /// </summary>
        /// <param name="filePath"> Absolute file path.</param>
        /// <param name="encode"> file encoding. example)UTF-8(65001) or Shift_JIS(932).</param>
        private void ReadIniFile(string filePath,
            System.Text.Encoding encode = null)
        {
            if (encode == null)
            {
                //utf-8(このプロジェクトのlocal iniは一時的に
                //utf-8 no BOMで統一)
                encode = new System.Text.UTF8Encoding(false);
            }

            string[] contents = System.IO.File.ReadAllLines(filePath, encode);

            //現在のセクション
            string section = "";

            // Lines are used exactly as read, with no trimming, so "Key = Value" is stored under
            // "Key " with the value " Value".
            foreach (string lineRaw in contents)
            {
                string line = lineRaw;

                //セクション行
                if (line.StartsWith("["))
                {
                    // Every square bracket in the line is removed, so "[Main]" becomes "Main".
                    // Repeating a header starts a fresh dictionary and discards the keys read
                    // earlier for that section.
                    section = line.Replace("[", "");

                    section = section.Replace("]", "");
                    _iniData[section] = new Dictionary<string, string>();
                }

                //key値にもセクション情報をセットする
                int splitPos = line.IndexOf("=");

                // Only the first '=' splits the line, so "Title=A=B" gives key "Title" and value
                // "A=B". A later line with the same key in the same section overwrites the earlier
                // value, and lines that are neither headers nor contain '=' are ignored.
                if (splitPos >= 0)
                {
                    string key = line.Substring(0, splitPos);

                    string value = 
                        line.Substring(splitPos + 1, 
                                       line.Length - (splitPos + 1));

                    _iniData[section][key] = value;
                }
            }
        }

        /// <summary>
        /// ;を消します。
        /// </summary>
        private string RemoveComment(string line)
        {
            string removeResult = line;

            //Index of ";" position
            int commentPos = line.IndexOf(";");

            if (commentPos != -1)
            {
                removeResult = line.Substring(0, commentPos);
            }

            return removeResult;
        }

        /// <summary>
        /// LCID の主言語から、その言語の既定 LCID を求めます。
        /// </summary>
        /// <param name="lcId">CultureInfo.LCID。0 なら現在のカルチャ</param>
        private int GetPrimaryLCID(int lcId = 0)
        {
            int useLCID = 0;
            int useLcidPrimaryLang = 0;//Return value

            // An lcId of 0 stands for the current culture's LCID.
            if (lcId == 0)
            {
                useLCID = System.Globalization.CultureInfo.CurrentCulture.LCID;
            }
            else
            {
                useLCID = lcId;
            }

            //参照 https://msdn.microsoft.com/ja-jp/library/ee344334.aspx
            //その言語用 戻り値
            switch (useLCID & 0x000000FF)
            {//Languageの値を取得
                // The mask keeps the low byte of the LCID as the language number. For example,
                // 1041 is 0x0411, which gives 17 and maps back to 1041, while 2057 is 0x0809,
                // which gives 9 and maps to 1033. Languages not listed also fall back to 1033.
                case 4://MAKELCID(MAKELANGID(LANG_CHINESE, SUBLANG_CHINESE_SIMPLIFIED), SORT_DEFAULT)
                    useLcidPrimaryLang = 2052;
                    break;
                case 9://MAKELCID(MAKELANGID(LANG_ENGLISH, SUBLANG_DEFAULT,SORT_DEFAULT)
                    useLcidPrimaryLang = 1033;
                    break;             
                case 12://MAKELCID(MAKELANGID(LANG_FRENCH, SUBLANG_FRENCH,SORT_DEFAULT)
                    useLcidPrimaryLang = 1036;
                    break;
                case 7://MAKELCID(MAKELANGID(LANG_GERMAN, SUBLANG_DEFAULT),SORT_DEFAULT)
                    useLcidPrimaryLang = 1031;
                    break;
                case 16://MAKELCID(MAKELANGID(LANG_ITALIAN, SUBLANG_DEFAULT),SORT_DEFAULT)
                    useLcidPrimaryLang = 1040;
                    break;
                case 17://MAKELCID(MAKELANGID(LANG_JAPANESE, SUBLANG_DEFAULT),SORT_DEFAULT)
                    useLcidPrimaryLang = 1041;
                    break;
                case 18://MAKELCID(MAKELANGID(LANG_KOREAN, SUBLANG_KOREAN),SORT_DEFAULT)
                    useLcidPrimaryLang = 1042;
                    break;
                case 22://MAKELCID(MAKELANGID(LANG_PORTUGUESE, SUBLANG_PORTUGUESE_BRAZILIAN),SORT_DEFAULT)
                    useLcidPrimaryLang = 1046;
                    break;
                case 25://MAKELCID(MAKELANGID(LANG_RUSSIAN, SUBLANG_DEFAULT),SORT_DEFAULT)
                    useLcidPrimaryLang = 1049;
                    break;
                case 10://MAKELCID(MAKELANGID(LANG_SPANISH,SUBLANG_SPANISH),SORT_DEFAULT)
                    useLcidPrimaryLang = 1034;
                    break;
                case 31://MAKELCID(MAKELANGID(LANG_TURKISH,SUBLANG_TURKISH),SORT_DEFAULT)
                    useLcidPrimaryLang = 1055;
                    break;
                default:
                    useLcidPrimaryLang = 1033;
                    break;
            }

            return useLcidPrimaryLang;
        }
    }//終了 class IniManager
}//終了 namespace RennoNia
