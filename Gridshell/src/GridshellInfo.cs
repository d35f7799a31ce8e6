/*
 * Supplies the assembly metadata Grasshopper reads for the Gridshell plug-in, namely author name
 * and contact, and also carries two public fields set in the constructor.
 */
using System;
using Grasshopper.Kernel;

namespace Gridshell
{
    public class GridshellInfo : GH_AssemblyInfo
    {
        public DateTime expirationDate;
        public int max_iteration;

        /// <summary>
        /// Sets expirationDate to a fixed date and max_iteration to 1000. Both fields stay public
        /// and writable afterwards.
        /// </summary>
        public GridshellInfo()
        {
            this.expirationDate = new DateTime(2016, 10, 30);
            max_iteration = 1000;
        }
        public override string AuthorContact
        {
            get
            {
                return "jane.doe@author.example";
            }
        }
        public override string AuthorName
        {
            get
            {
                return "Jane Doe";
            }
        }
    }
}
