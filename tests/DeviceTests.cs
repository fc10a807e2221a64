/*
 * Drives the device classes against a port given by a StandIn object for each kind of device,
 * checking both normal answers and error codes. Arduino and relay board failures come out as a
 * DeviceException carrying an ErrorCode. SprogDevice methods instead return a long code, where 0
 * means success. Some checks look at what the device received, because the DeviceStandIn program
 * sends no reply to commands such as W, M with a value, + or >.
 */
using System.IO;
using BrireNex;
using BrireNex.Sprog;
using BrireNex.UsbGCE;
using Xunit;

namespace Program.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Passes the name Capteur to the base class. Init compares it with the name the device
        /// reports and then reads the version.
        /// </summary>
        private class Sensor : ArduinoSerialPortDevice
        {
            public Sensor(string strPortName) : base("Capteur")
            {
                PortName = strPortName;
            }
        }

        [Fact]
        public void ArduinoDeviceIsIdentified()
        {
            using (StandIn standIn = new StandIn("arduino", "Capteur", "1.4"))
            {
                Sensor sensor = new Sensor(standIn.PortName);
                sensor.Init();
                Assert.Equal("1.4", sensor.DeviceVersion);
                Assert.Equal("Impossible d'ouvrir le port " + standIn.PortName, sensor.GetErrMsgFor(SerialPortDevice.ERR_COM_OPEN));
                sensor.Close();
                Assert.False(sensor.IsSerialPortOpen);
            }
            using (StandIn standIn = new StandIn("arduino", "Balance", "2.0"))
            {
                Sensor sensor = new Sensor(standIn.PortName);
                // A device that reports the name Balance fails identification, and the exception
                // carries the expected name Capteur, not the reported one.
                DeviceException exception = Assert.Throws<DeviceException>(() => sensor.Init());
                Assert.Equal(ArduinoSerialPortDevice.ERR_ID_CHECKING, exception.ErrorCode);
                Assert.Equal("Capteur", exception.DeviceName);
                sensor.Close();
            }
            // A path with no port behind it fails when the port is opened, and Init throws.
            Sensor absent = new Sensor(Path.Combine(Path.GetTempPath(), "port-absent"));
            Assert.Equal(SerialPortDevice.ERR_COM_OPEN, Assert.Throws<DeviceException>(() => absent.Init()).ErrorCode);
        }

        [Fact]
        public void RelayBoardSetsAndReadsItsRelays()
        {
            using (StandIn standIn = new StandIn("x440"))
            {
                X440 board = new X440();
                board.SetSerialPortParam(standIn.PortName);
                board.Init();
                // Relay indexes passed to SetState and GetState start at 0, so index 1 is the
                // second of the four relays.
                board.SetState(1, true);
                Assert.Equal(new[] { false, true, false, false }, board.GetStates());
                // Index -1 reaches relay 4: the board receives S41 and GetState(3) reads it back.
                // Index 4 is past the end and is rejected.
                board.SetState(-1, true);
                Assert.True(standIn.Received("S41"));
                Assert.True(board.GetState(3));
                Assert.Equal(GceBase.ERR_INVALID_ARGS, Assert.Throws<DeviceException>(() => board.SetState(4, true)).ErrorCode);
                board.Close();
            }
        }

        /// <summary>
        /// Each SPROG test starts with a successful InitSprog on the test's port.
        /// </summary>
        private static SprogDevice InitSprog(StandIn standIn)
        {
            SprogDevice sprog = new SprogDevice { PortName = standIn.PortName };
            Assert.Equal(0, sprog.InitSprog());
            return sprog;
        }

        [Fact]
        public void SprogConnectionModeAndStatus()
        {
            using (StandIn standIn = new StandIn("sprog", "SPROG II", "2.5"))
            {
                SprogDevice sprog = InitSprog(standIn);
                // The identification joins the device's name, Ver and its version, as given in its
                // answer to the ? command.
                Assert.Equal("SPROG II Ver 2.5", sprog.DeviceIdentification);
                SprogMode mode;
                Assert.Equal(0, sprog.GetMode(out mode));
                Assert.True(mode._03_CalcError && mode._10_Sp28);
                Assert.True(standIn.Received("W"));

                // Switches from 28 to 128 speed steps. Comparing the decimal values checks every
                // mode bit that is read back, not only the two that changed.
                mode._10_Sp28 = false;
                mode._11_Sp128 = true;
                Assert.Equal(0, sprog.SetMode(mode));
                SprogMode modeRead;
                Assert.Equal(0, sprog.GetMode(out modeRead));
                Assert.Equal(mode.CalculateDecValue(), modeRead.CalculateDecValue());

                bool bZtc;
                Assert.Equal(0, sprog.SetCompatibilityModeZTC(true));
                Assert.Equal(0, sprog.GetCompatibilityModeZTC(out bZtc));
                Assert.True(bZtc);

                SprogStatus status;
                Assert.Equal(0, sprog.SetTestBenchTrackPower(true));
                Assert.Equal(0, sprog.GetSprogStatus(out status));
                // With track power on, the status gives the overload threshold, idle current and
                // current limit that the DeviceStandIn program reports. With power off, that
                // program gives 0 for the middle value.
                Assert.Equal(new[] { 0x3E8, 0x12, 0x320 }, new[] { status.AN0, status.OutputReading, status.AN2 });
                Assert.Equal(0, sprog.CloseSprog());
            }
            using (StandIn standIn = new StandIn("arduino", "Capteur", "1.4"))
            {
                // A device that answers as an Arduino is not accepted as a SPROG, and InitSprog
                // returns ERR_HD_INIT rather than throwing.
                Assert.Equal(SprogDevice.ERR_HD_INIT, new SprogDevice { PortName = standIn.PortName }.InitSprog());
            }
        }

        [Fact]
        public void ProgrammingTrackWritesAndReadsCvs()
        {
            using (StandIn standIn = new StandIn("sprog", "SPROG II", "2.5"))
            {
                SprogDevice sprog = InitSprog(standIn);
                int iValue;
                Assert.Equal(0, sprog.WriteCV(1, 42));
                Assert.Equal(0, sprog.ReadCV(1, out iValue));
                Assert.Equal(42, iValue);
                // The extra true argument sends the CV write as a V command, which shows up as V
                // 29 38 on the device side.
                Assert.Equal(0, sprog.WriteCV(29, 38, true));
                Assert.Equal(0, sprog.ReadCV(29, out iValue, true));
                Assert.Equal(38, iValue);
                Assert.True(standIn.Received("V 29 38"));
                // CV 300 is within the command's range but above the 256 CVs of the DeviceStandIn
                // programming-track decoder, so the answer is No Ack. CV 0 is out of range and is
                // answered with !E.
                Assert.Equal(SprogDevice.ERR_HD_ANS_NO_ACK, sprog.ReadCV(300, out iValue));
                Assert.Equal(SprogDevice.ERR_HD_ANS_ERROR, sprog.WriteCV(0, 1));
                sprog.CloseSprog();
            }
        }

        [Fact]
        public void TestBenchSendsSpeedAndFunctionPackets()
        {
            using (StandIn standIn = new StandIn("sprog", "SPROG II", "2.5"))
            {
                SprogDevice sprog = InitSprog(standIn);
                int iAddress;
                Assert.Equal(0, sprog.SetTestBenchAddress(1234));
                Assert.Equal(0, sprog.GetTestBenchAddress(out iAddress));
                Assert.Equal(1234, iAddress);

                // mode 28 crans : décalage de 3
                Assert.Equal(0, sprog.SetTestBenchSpeed(10));
                Assert.Equal(0, sprog.SetTestBenchSpeed(-10));
                Assert.Equal(0, sprog.SetTestBenchSpeedEmergencyStop());
                Assert.Equal(0, sprog.SetTestBenchFunction(3, 0, true));
                Assert.Equal(0, sprog.SetTestBenchFunction(1234, 13, true));
                Assert.Equal(0, sprog.SetTestBenchFunctionAccessory(511, 1, true));
                // 511 is accepted and 512 is not, so 511 is the highest accessory address.
                Assert.Equal(SprogDevice.ERR_HD_ACCESSORY_ADDRESS_TOO_HIGH, sprog.SetTestBenchFunctionAccessory(512, 1, true));
                // mode 14 crans : l'arrêt d'urgence vaut 1
                SprogMode mode;
                Assert.Equal(0, sprog.GetMode(out mode));
                mode._10_Sp28 = false;
                mode._09_Sp14 = true;
                Assert.Equal(0, sprog.SetMode(mode));
                Assert.Equal(0, sprog.SetTestBenchSpeed(5));
                Assert.Equal(0, sprog.SetTestBenchSpeedEmergencyStop());
                // Forward and reverse speed 10 in 28-step mode appear as > 13 and < 13. Speed 5 in
                // 14-step mode appears as > 6, and the 14-step emergency stop as > 1. The O
                // commands carry the function and accessory packets as hex bytes, each followed by
                // a space.
                foreach (string strCommand in new[] { "> 13", "< 13", "< 2", "O 03 90 ", "O c4 d2 de 01 ", "O bf 89 ", "> 6", "> 1" })
                    Assert.True(standIn.Received(strCommand), strCommand);
                sprog.CloseSprog();
            }
        }
    }
}
