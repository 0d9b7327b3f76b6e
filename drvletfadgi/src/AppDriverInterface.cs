/*
 * Driver interface that App creates; all behavior is inherited unchanged.
 */
namespace drvlet
{
    internal class AppDriverInterface : drvletcore.AppDriverInterface
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AppDriverInterface()
        {
        }
    }

}
