using System;
using com.renvavo.util;

namespace com.renvavo.amaze.engine
{
    /// <summary>
    /// Wraps one finished report as a complete text string, stored as UTF-8.
    /// </summary>
    public class Report : Serializable
    {
        /// <summary>
        /// the LLP string that is the Report
        /// </summary>
        private string reportLLP;

        public Report()
        {
            reportLLP = null;
        }

        public Report(string m_reportLLP)
        {
            this.reportLLP = m_reportLLP;
        }

        public override void readObject(byte[] o)
        {
            LLPTokenizer tn = new LLPTokenizer(o);

            // A parse failure is swallowed and the previous text is left as it was.
            try
            {
                fromLLP(tn);
            }
            catch (Exception)
            {
            }
        }

        public override byte[] writeObject()
        {
            return StringUtils.convertStrToUTF8Buff(reportLLP); // no error LLP support
        }

        protected void fromLLP(LLPTokenizer llp)
        {
            reportLLP = StringUtils.UTF8toLocale(llp.getBuffer());
        }

        /// <returns> the reportLLP </returns>
        public string getReportLlp()
        {
            return reportLLP;
        }

        /// <param name="reportllp"> the reportLLP to set </param>
        public void setReportLLP(string reportllp)
        {
            reportLLP = reportllp;
        }
    }
}
