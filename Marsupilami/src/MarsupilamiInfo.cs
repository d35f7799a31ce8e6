/*
 * Supplies Grasshopper with this plug-in's assembly metadata (name, an empty description and
 * author details) through overridden read-only properties.
 */
using System;
using Grasshopper.Kernel;

namespace Marsupilami
{
    public class MarsupilamiInfo : GH_AssemblyInfo
    {
        /// <summary>
        /// Set once by the constructor; nothing in this class reads it afterwards.
        /// </summary>
        public DateTime expirationDate;
        public MarsupilamiInfo()
        {
            expirationDate = new DateTime(2016, 10, 30);
        }
        public override string AssemblyName
        {
            get { return "Marsupilami"; }
        }
        public override string AssemblyDescription
        {
            get { return ""; }
        }

        public override string AuthorContact
        {
            get { return "contact@plugin-author.example"; }
        }

        public override string AuthorName
        {
            get { return "Plugin Author"; }
        }
    }
}
