using System;

namespace QuaviZo.sources
{
    // members DorvoMex's controller uses (licences of the order system)
    public partial class TVTLicenceItem
    {
        public DateTime dtEnd;
        public DateTime dtStart;
        public int licId;
        public int nbreDiffs;
        public int type;
        public string types = "";

        public void faitArgument()
        {
            Param1 = basicParametersClass.packFields(this, param1Arguments);
        }
    }
}
