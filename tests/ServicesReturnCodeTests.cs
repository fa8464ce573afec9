/*
 * Checks that ServicesReturnCode round-trips through DataContractSerializer, written as its member
 * name in the server's data contract namespace.
 */
using System.IO;
using System.Runtime.Serialization;
using Garmetec.License.Client.LicenseServerExternalServiceReference;
using Xunit;

namespace Garmetec.License.Tests
{
    public class ServicesReturnCodeTests
    {
        [Fact]
        public void DataContractWritesMemberNameInServerNamespaceAndReadsItBack()
        {
            var serializer = new DataContractSerializer(typeof(ServicesReturnCode));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, ServicesReturnCode.LicenseAlreadyActivated);
            string xml = System.Text.Encoding.UTF8.GetString(stream.ToArray());

            Assert.Contains("xmlns=\"http://schemas.datacontract.org/2004/07/Garmetec.License.Server.Common\"", xml);
            Assert.Contains(">LicenseAlreadyActivated</ServicesReturnCode>", xml);
            // WriteObject leaves the stream at its end, so it is rewound before reading the value
            // back.
            stream.Position = 0;
            Assert.Equal(ServicesReturnCode.LicenseAlreadyActivated, serializer.ReadObject(stream));
        }
    }
}
