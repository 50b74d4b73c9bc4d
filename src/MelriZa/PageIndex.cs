/*
 * Numbers the application's form pages from 0 to 3, with Close as 4.
 */
namespace MelriZa
{
    public enum PageIndex
    {
        FormGuide = 0,
        FormRetry = 1,
        FormUpdater = 2,
        FormCongratulation = 3,
        Close = 4
    }
}
