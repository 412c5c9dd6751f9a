// helper members DorvoMex's controller uses
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using QuaviZo.sources;

namespace QuaviZo.Helper
{
    public partial class helper
    {
        public static string TELREVEXSchedulerName { get { return TVTSchedulerName; } set { TVTSchedulerName = value; } }

        public string Encrypt(string text)
        {
            return everyWhereDatabase.CryptorEngine.TELREVEXEncrypt(text);
        }

        public string encryptString(string text)
        {
            return everyWhereDatabase.CryptorEngine.TELREVEXEncrypt(text);
        }

        public string decryptString(string cipher)
        {
            return everyWhereDatabase.CryptorEngine.TELREVEXDecrypt(cipher);
        }

        // base64 of a 16-byte salt followed by the PBKDF2 hash (10000 rounds) of the password
        public string passwordHash(string password)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            byte[] hash;
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000)) hash = pbkdf2.GetBytes(20);
            byte[] all = new byte[36];
            Array.Copy(salt, 0, all, 0, 16);
            Array.Copy(hash, 0, all, 16, 20);
            return Convert.ToBase64String(all);
        }

        // true when password gives the stored hash made by passwordHash
        public bool verifieHash(string password, string storedHash)
        {
            if (password == null || storedHash == null || storedHash == "") return false;
            byte[] all;
            try { all = Convert.FromBase64String(storedHash); }
            catch (FormatException) { return false; }
            if (all.Length != 36) return false;
            byte[] salt = new byte[16];
            Array.Copy(all, 0, salt, 0, 16);
            byte[] hash;
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000)) hash = pbkdf2.GetBytes(20);
            int diff = 0;
            for (int i = 0; i < 20; i++) diff |= hash[i] ^ all[16 + i];
            return diff == 0;
        }

        public string generatePassword()
        {
            const string chars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            byte[] b = new byte[10];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            char[] res = new char[10];
            for (int i = 0; i < 10; i++) res[i] = chars[b[i] % chars.Length];
            return new string(res);
        }

        public int getNumberOfArgument(string param)
        {
            return basicParametersClass.getNumberOfArgument(param);
        }

        public string getSubArgument(string param, int num, int nbArg)
        {
            return basicParametersClass.getSubArgument(param, num, nbArg);
        }

        // a folder name without the characters Windows refuses in a path part
        public bool valideNomDirectory(string name)
        {
            if (name == null || name.Trim() == "") return false;
            return name.IndexOfAny(new char[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }) == -1;
        }

        public void deleteFile(string fileName)
        {
            string f = fileName.Replace('\\', Path.DirectorySeparatorChar);
            if (File.Exists(f)) File.Delete(f);
        }

        // the names of the masters of level levelId in sll, then name, joined with "\"
        public string getFullScheduleLevelName1(Dictionary<int, ScheduleLevels> sll, int levelId, string name)
        {
            List<string> names = new List<string>();
            names.Add(name);
            ScheduleLevels sl;
            int guard = 0;
            while (sll.TryGetValue(levelId, out sl) && sl.masterLevel != levelId && guard++ < 100)
            {
                levelId = sl.masterLevel;
                if (!sll.TryGetValue(levelId, out sl)) break;
                names.Insert(0, sl.name);
            }
            return string.Join("\\", names.ToArray());
        }

        // true when level is startingLevelId or one of its sub-levels in sllD
        public bool verifieSiLevelDansStartingLevel(Dictionary<int, ScheduleLevels> sllD, TVTUser user, int level, int startingLevelId)
        {
            ScheduleLevels sl;
            int guard = 0;
            while (guard++ < 100)
            {
                if (level == startingLevelId) return true;
                if (!sllD.TryGetValue(level, out sl) || sl.masterLevel == level) return false;
                level = sl.masterLevel;
            }
            return false;
        }

        // the calls without the last arguments: relative names under TVToolsDir
        public string loadFile(string fileName)
        {
            return loadFile(fileName, 0, false, 1);
        }

        public string loadFile(string fileName, int mode, bool mustExist)
        {
            return loadFile(fileName, mode, mustExist, 1);
        }

        public bool saveFile(string fileName, int mode, string content)
        {
            return saveFile(fileName, mode, content, 1);
        }

        public Dictionary<int, ScheduleLevels> getScheduleLevels(TVTUser user)
        {
            return getScheduleLevels(user, false);
        }

        // the names from the top level down to levelId in sll, joined with ""; "" for an unknown level
        public string getFullScheduleLevelName(Dictionary<int, ScheduleLevels> sll, int levelId)
        {
            ScheduleLevels sl;
            if (sll == null || !sll.TryGetValue(levelId, out sl)) return "";
            return getFullScheduleLevelName1(sll, levelId, sl.name);
        }

        // id of the folder name under level (the existing one when reuse), 0 when it cannot be made
        public int createMediaItemsDirectory(int level, int type, string name, bool reuse = true)
        {
            if (reuse)
            {
                MediaItems mi = TVT.tvtEVW.chercheMediaItemFromNameSQL(name, level, type);
                if (mi != null && mi.dirType == 1) return mi.compteur;
            }
            MediaItems n = TVT.tvtEVW.createMediaItems(level, type, 1, TVT.myCompanyID, name, name, 0, 0);
            if (n == null) return 0;
            return n.compteur;
        }

        // the items under folder mi, sub-folders' items included, added to l (a new list when null)
        public List<MediaItems> getAllChildMedias(MediaItems mi, List<MediaItems> l = null)
        {
            if (l == null) l = new List<MediaItems>();
            List<MediaItems> children = TVT.tvtEVW.getMediaItemFromLevelSQL(TVT.myCompanyID, mi.compteur);
            if (children == null) return l;
            foreach (MediaItems c in children)
            {
                if (c.compteur == mi.compteur) continue;
                l.Add(c);
                if (c.dirType == 1) getAllChildMedias(c, l);
            }
            return l;
        }

        // the value after prefix (e.g. "sd:") among the comma-separated items of param, "" when absent
        public string findArgument(string param, string prefix)
        {
            if (param == null) return "";
            foreach (string part in param.Split(',', '¤'))
                if (part.StartsWith(prefix)) return part.Substring(prefix.Length);
            return "";
        }
    }
}
