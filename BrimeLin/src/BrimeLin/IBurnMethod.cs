/*
 * A burn backend. Program calls Init before StartBurn and polls nProcessPersent while the burn
 * runs.
 */
namespace BrimeLin
{
    public interface IBurnMethod
    {
        int Init(BurnToolInfo oInfo);
        int StartBurn();
        int BurnSerialNumber();
        string GetVersion();
        double nProcessPersent { get; }
    }
}
