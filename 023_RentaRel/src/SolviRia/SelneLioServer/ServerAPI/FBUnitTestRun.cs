/*
 * Holds the data for one test run and its per-test results, shaped for XmlSerializer. Scalar
 * properties become XML attributes, while Message, StackTrace and Results become child elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SolviRia.SelneLioServer.ServerAPI
{
    [Serializable]
    public class FBUnitTestResult
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public long Time { get; set; }

        [XmlAttribute]
        public DateTime StartTime { get; set; }

        [XmlAttribute]
        public DateTime EndTime { get; set; }

        [XmlAttribute]
        public bool Executed { get; set; }

        [XmlAttribute]
        public bool Result { get; set; }

        public string Message { get; set; }

        public string StackTrace { get; set; }
    }

    [Serializable]
    public class FBUnitTestRun
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int TotalRun { get; set; }

        [XmlAttribute]
        public int TotalNotRun { get; set; }

        [XmlAttribute]
        public int TotalPassed { get; set; }

        [XmlAttribute]
        public int TotalFailed { get; set; }

        [XmlAttribute]
        public long TotalDuration { get; set; }

        public FBUnitTestResult[] Results { get; set; }

        /// <summary>
        /// Copies Results into a new list and drops entries whose Result differs, so a new array is
        /// returned and Results is left unchanged. A null Results makes the List constructor throw
        /// ArgumentNullException.
        /// </summary>
        public FBUnitTestResult[] FilterResults(bool result)
        {
            List<FBUnitTestResult> resultList = new List<FBUnitTestResult>(Results);

            resultList.RemoveAll(r => r.Result != result);
            return resultList.ToArray();
        }
    }
}
