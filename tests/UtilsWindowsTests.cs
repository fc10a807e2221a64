/*
 * Tests the ElviMex utility classes that touch the machine: value encoding for the registry,
 * product keys under the current user's Software\QuareVan key, the TraceMgr log file and MAC
 * addresses read from the network interfaces. The registry and network tests depend on real system
 * state, so the registry test clears its key before building the entries it expects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using ElviMex.Utils;
using ElviMex.Utils.Windows;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests
{
    public class UtilsWindowsTests
    {
        [Fact]
        public void EncodedValueIsDecodedBack()
        {
            string strEncoded = RegEdit.EncodeValue("mot de passe");
            // Encoding must change the text, and decoding must restore it exactly.
            Assert.NotEqual("mot de passe", strEncoded);
            Assert.Equal("mot de passe", RegEdit.DecodeValue(strEncoded));
        }

        [Fact]
        public void ProductKeysAreListed()
        {
            // The false argument lets the delete pass when the key is absent, so the list starts
            // empty on any machine.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\QuareVan", false);
            Assert.Empty(RegEdit.GetQuareVanKeys());
            Registry.CurrentUser.CreateSubKey(@"Software\QuareVan\DccCenter").Close();
            Registry.CurrentUser.CreateSubKey(@"Software\QuareVan\TestBench").Close();
            List<string> listKeys = RegEdit.GetQuareVanKeys();
            // Key names are compared without regard to case, so the listing may return them in any
            // casing.
            Assert.Contains("dcccenter", listKeys, StringComparer.OrdinalIgnoreCase);
            Assert.Contains("testbench", listKeys, StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public void TraceLogWritesItsLinesInOrder()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(strFolder);
            TraceMgr.Instance.Initialization(strFolder, false);
            Assert.True(TraceMgr.Instance.AddStartMessage());
            Assert.True(TraceMgr.Instance.Add(TraceType.Info, "voie alimentée"));
            Assert.True(TraceMgr.Instance.AddWithStackTrace(TraceType.Warning, "surcharge"));
            Assert.True(TraceMgr.Instance.AddWithStackTrace(TraceType.Err_Fatal, new InvalidOperationException("SPROG absent")));
            Assert.True(TraceMgr.Instance.AddCloseMessage());

            // Only lines holding " - " are kept because the log may hold other lines; the five
            // traces must appear in the order they were written.
            string[] astrLines = File.ReadAllLines(Path.Combine(strFolder, "LogFile.txt")).Where(l => l.Contains(" - ")).ToArray();
            Assert.Equal(5, astrLines.Length);
            Assert.EndsWith("INFO - START APPLICATION : Let's go !", astrLines[0]);
            Assert.EndsWith("INFO - voie alimentée", astrLines[1]);
            // For a warning, AddWithStackTrace appends the full name of the calling method.
            Assert.EndsWith("WARNING - surcharge - Program.Tests.UtilsWindowsTests.TraceLogWritesItsLinesInOrder", astrLines[2]);
            Assert.Contains("FATAL ERROR - SPROG absent", astrLines[3]);
            Assert.EndsWith("INFO - APPLICATION CLOSED", astrLines[4]);
        }

        [Fact]
        public void MacAddressesOfTheMachineInterfaces()
        {
            Dictionary<string, string> dicMac = MacAddressMgr.GetAllMacAddressByDeviceName();
            // The expected set is every interface that is up, has a physical address with a
            // nonzero byte and has at least one unicast address.
            List<NetworkInterface> listExpected = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up
                && nic.GetPhysicalAddress().GetAddressBytes().Any(b => b != 0) && nic.GetIPProperties().UnicastAddresses.Count > 0).ToList();
            Assert.NotEmpty(dicMac);
            Assert.Equal(listExpected.Select(nic => nic.Name).OrderBy(n => n), dicMac.Keys.OrderBy(n => n));
            foreach (NetworkInterface nic in listExpected)
                Assert.Equal(BitConverter.ToString(nic.GetPhysicalAddress().GetAddressBytes()).Replace('-', ':'), MacAddressMgr.GetMacAddress(nic.Name));
            // An unknown device name returns an empty string, not null or an exception.
            Assert.Equal("", MacAddressMgr.GetMacAddress("carte inconnue"));
        }
    }
}
