/*
 * Settings passed to IBurnMethod.Init. Program fills only strBinSource, strBurnBin and strBurnExe
 * from BurnInConfig and leaves the rest at their defaults.
 */
namespace BrimeLin
{
    public class BurnToolInfo
    {
        public bool bIsNeedBurn;
        public bool bIsSerialBurn;
        public bool bIsVersionTool;
        public int nDurationSec;
        public string strBinSource;
        public string strBurnBin;
        public string strBurnExe;
        public string strDllName;
        public string strSerialConfig;
        public string strSerialExe;
        public string strSerialNumber;
    }
}
