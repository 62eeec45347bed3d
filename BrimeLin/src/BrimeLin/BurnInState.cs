/*
 * Result codes for a burn. Program treats a StartBurn result equal to SUCESS (1) as success.
 */
namespace BrimeLin
{
    public enum BurnInState
    {
        FAIL,
        SUCESS
    }
}
