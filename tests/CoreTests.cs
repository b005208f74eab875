/*
 * Pins down three Core helpers. Converter has its rules for null, DBNull, boolean text and values
 * that cannot convert. JSON must round-trip a JSONTable and use its date format.
 * SizeCountingHelper is a TCP listener that reads a length-prefixed JSON frame and hands the
 * decoded SizeCountingData to a static callback. The assembly attribute makes test classes run one
 * at a time, so no other test changes the helper's static Port or callback while this one runs.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Core.Proxy;
using Core.Utils;
using Xunit;

// Several view models read the static Environmental.Permission: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ConverterTests
    {
        [Fact]
        public void NullableTargetsTakeNullAndDbNullAsNull()
        {
            // A nullable target turns both null and DBNull into null, and so does a string target.
            Assert.Null(Converter.Convert<int?>(null));
            Assert.Null(Converter.Convert<decimal?>(DBNull.Value));
            Assert.Null(Converter.Convert<string>(DBNull.Value));
        }

        [Fact]
        public void TrueAndFalseTextBecomeOneAndZero()
        {
            // Boolean text maps to 1 and 0 for integral and decimal targets, whether nullable or
            // not.
            Assert.Equal(1, Converter.Convert<int>("True"));
            Assert.Equal(0L, Converter.Convert<long?>("False"));
            Assert.Equal(1m, Converter.Convert<decimal?>("True"));
        }

        [Fact]
        public void OneAndZeroBecomeBooleans()
        {
            Assert.True(Converter.Convert<bool>("1"));
            Assert.False(Converter.Convert<bool?>(0));
            Assert.True(Converter.Convert<bool>(1));
        }

        [Fact]
        public void NumbersAndTextConvertBetweenTypes()
        {
            Assert.Equal(12.5m, Converter.Convert<decimal>("12.5"));
            Assert.Equal("42", Converter.Convert<string>(42));
            Assert.Equal(7, Converter.Convert<int?>(7L));
        }

        [Fact]
        public void ValueThatCannotConvertGivesTheTypesDefault()
        {
            // Guid.Empty cannot become an int, so the result is the default 0; for an int? target,
            // text that cannot be parsed gives null.
            Assert.Equal(0, Converter.Convert(Guid.Empty, typeof(int)));
            Assert.Null(Converter.Convert("abc", typeof(int?)));
        }

        [Fact]
        public void NullAndDbNullGiveTheDefaultOfAPlainValueType()
        {
            Assert.Equal(0, Converter.Convert<int>(null));
            Assert.Equal(0m, Converter.Convert<decimal>(DBNull.Value));
            Assert.False(Converter.Convert<bool>(DBNull.Value));
            // The generic overload turns null into default(T), but the Type overload given null
            // and a plain int returns DBNull.Value, so the two overloads differ in this case.
            Assert.Equal(DBNull.Value, Converter.Convert(null, typeof(int)));
        }
    }

    public class JsonTests
    {
        [Fact]
        public void TableRoundTripsWithColumnMetaAndRows()
        {
            var table = new JSONTable
            {
                ColumnCount = 2,
                ColumnNames = new[] { "ID", "NAME" },
                ColumnMeta = new[] { new ColumnMeta { Idx = 1, Name = "ID", DBType = "NUMBER" }, new ColumnMeta { Idx = 2, Name = "NAME", DBType = "VARCHAR2" } },
                Data = new[] { new object[] { 1, "a" }, new object[] { 2, "b" } }
            };

            var back = JSON.Deserialize<JSONTable>(JSON.Serialize(table));

            Assert.Equal(2, back.ColumnCount);
            Assert.Equal(new[] { "ID", "NAME" }, back.ColumnNames);
            Assert.Equal("VARCHAR2", back.ColumnMeta[1].DBType);
            // Data is an array of rows, each an array of cells, so [1][1] is the second row's
            // NAME.
            Assert.Equal("b", back.Data[1][1]);
        }

        [Fact]
        public void DatesUseTheServersFormat()
        {
            // The serialized text must contain the date as yyyy-MM-dd HH:mm:ss, and reading it
            // back must give the same DateTime to the second.
            var json = JSON.Serialize(new SizeCountingDataHolder { At = new DateTime(2026, 3, 4, 5, 6, 7) });
            Assert.Contains("2026-03-04 05:06:07", json);
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), JSON.Deserialize<SizeCountingDataHolder>(json).At);
        }

        [System.Runtime.Serialization.DataContract]
        public class SizeCountingDataHolder
        {
            [System.Runtime.Serialization.DataMember]
            public DateTime At { get; set; }
        }
    }

    public class SizeCountingHelperTests
    {
        [Fact]
        public void LengthPrefixedJsonFromTheScannerArrivesAsData()
        {
            // Port 0 makes the OS choose a free port. The listener is stopped right away so that
            // SizeCountingHelper can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            SizeCountingData received = null;
            var arrived = new ManualResetEventSlim();
            SizeCountingHelper.Port = port;
            // The callback runs on the helper's side, so the event lets the test thread wait until
            // the data has been handed over.
            SizeCountingHelper.DataReceived = d => { received = d; arrived.Set(); };
            // Start returns true the first time and false while the helper is already running.
            Assert.True(SizeCountingHelper.Start());
            Assert.False(SizeCountingHelper.Start());
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    var stream = client.GetStream();
                    var body = Encoding.UTF8.GetBytes("{\"Barcode\":\"SN001\",\"Weight\":1.5,\"Length\":10,\"Width\":20,\"Height\":30}");
                    // A frame is a 4-byte length in BitConverter's byte order, followed by the
                    // UTF-8 JSON body of that length.
                    stream.Write(BitConverter.GetBytes(body.Length), 0, 4);
                    // The body is sent in two pieces with a pause in between, so the test passes
                    // only if the helper keeps reading until the whole announced length has
                    // arrived before it decodes.
                    stream.Write(body, 0, 7);
                    stream.Flush();
                    Thread.Sleep(50);
                    stream.Write(body, 7, body.Length - 7);
                    // The wait is capped at ten seconds, so a lost frame fails the test instead of
                    // hanging it.
                    Assert.True(arrived.Wait(TimeSpan.FromSeconds(10)));
                }
            }
            finally
            {
                // Stop runs in finally so that the listener is released even when the wait fails.
                SizeCountingHelper.Stop();
            }

            Assert.Equal("SN001", received.Barcode);
            // The JSON numbers 1.5 and 30 arrive as decimal Weight and Height.
            Assert.Equal(1.5m, received.Weight);
            Assert.Equal(30m, received.Height);
            // IsStoped turns true once Stop has run.
            Assert.True(SizeCountingHelper.IsStoped);
        }
    }
}
