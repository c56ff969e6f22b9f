/*
 * Holds three lists of file paths for usage logs, mapping XML files and timestamp files; each list
 * is null until a caller assigns it, which is why prepareSpool sets all three to empty lists
 * first.
 */
using System;
using System.Collections.Generic;

namespace ValleLio
{
    class FileList
    {
        private List<String> _ListOfUsageLogFiles;
        private List<String> _ListOfMappingXMLFiles;
        private List<String> _ListOfTimeStampFiles;

        public List<String> listOfUsageLogFiles
        {
            set { _ListOfUsageLogFiles = value; }
            get { return _ListOfUsageLogFiles; }
        }

        public List<String> listOfMappingXMLFiles
        {
            set { _ListOfMappingXMLFiles = value; }
            get { return _ListOfMappingXMLFiles; }
        }

        public List<String> listOfTimeStampFiles
        {
            set { _ListOfTimeStampFiles = value; }
            get { return _ListOfTimeStampFiles; }
        }
    }
}
