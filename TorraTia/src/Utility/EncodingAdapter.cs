/*
 * Wraps an Encoding and lets a different code page be reported in its place. AdaptedCodePage
 * returns the override when one is set and otherwise falls back to the wrapped encoding's own code
 * page.
 */
namespace TorraTia.Utility
{
    using System.Text;

    public class EncodingAdapter
    {
        #region constructor
        public EncodingAdapter(Encoding theEndoding, int adaptedCodePage = NoCodePage)
        {
            this.InnerEncoding = theEndoding;
            this._adaptedCodePage = adaptedCodePage;
        }
        #endregion

        #region constants
        /// <summary>
        /// Sentinel meaning no override. CodePage also returns it when no encoding is wrapped.
        /// </summary>
        public const int NoCodePage = -99;
        #endregion

        #region fields
        private int _adaptedCodePage = NoCodePage;
        #endregion

        #region properties
        public Encoding InnerEncoding { get; set; }

        public int CodePage
        {
            get
            {
                if (this.InnerEncoding != null)
                {
                    return this.InnerEncoding.CodePage;
                }

                return NoCodePage;
            }
        }

        public int AdaptedCodePage
        {
            get
            {
                if (this._adaptedCodePage != NoCodePage)
                {
                    return this._adaptedCodePage;
                }

                return this.CodePage;
            }

            set
            {
                // Setting NoCodePage clears the override again.
                this._adaptedCodePage = value;
            }
        }
        #endregion
    }
}
