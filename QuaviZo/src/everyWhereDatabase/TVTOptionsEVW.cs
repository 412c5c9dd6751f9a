using System;
using System.Reflection;

namespace everyWhereDatabase {
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class TVTOptionsEVW {
        /// <summary>
        /// Field names and types form the serialized layout, so renaming or retyping a field breaks
        /// data stored earlier.
        /// </summary>
        public int optionsNumber;
        public string tvtoolsLocalDir;  // tools local directory
        public int[] bufVX = new int[30];
        public int[] bufVX1 = new int[30];
        public int[] bufVX2 = new int[30];
        public string[] bufSX = new string[30];
        public string[] bufSX1 = new string[30];
        public string[] bufSX2 = new string[30];
        public string bufMemo1 = "";
        public string bufMemo2 = "";
        public TVTOptionsEVW() {
            // Must not exceed 30, the array length, or the loop throws. The loop leaves no string
            // slot null.
            optionsNumber = 30;
            for (int i = 0; i < optionsNumber; i++) {
                bufSX[i] = "";
                bufSX1[i] = "";
                bufSX2[i] = "";
                bufVX[i] = 0;
                bufVX1[i] = 0;
                bufVX2[i] = 0;
            }
        }
    };
};
