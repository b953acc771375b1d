/*
 * Maps a pin of the connected device to a bit mask of ePinCap flags that says what that pin can
 * do. GetPinCapabilities reads the device type once through GetDeviceType and picks a per-model
 * table. Most tables first turn the zero-based pinID into a one-based pin number before matching.
 * Device types without their own table, and a PoPLC57NG given a negative pinID, fall through to a
 * shared standard section. That section builds the mask from digital flags, an analog range that
 * depends on the device type, and a DAC check made through CheckSupport.
 */
namespace PoKeysDevice_DLL
{
    // PoKeysDevice Partial - pin capabilities

    public partial class PoKeysDevice : IPoKeysDevice
    {

        /// <summary>
        /// Get pin capabilities
        /// </summary>
        /// <param name="pinID">pin ID</param>
        /// <returns>pin capability mask</returns>
        public virtual ePinCap GetPinCapabilities(int pinID)
        {
            // The type is read once and compared as an int against the eDeviceTypes values, so the
            // switch below and the standard section's numeric test (deviceType < 10) both work on
            // the same number.
            int deviceType = GetDeviceType();
            // This starting value is used only by the PoPLC branch, which ORs its flags onto it;
            // the standard section overwrites ret before using it.
            ePinCap ret = ePinCap.pinRestricted;
            switch (deviceType)
            {
                // Recovery-mode devices report every pin, whatever its ID, as restricted, without
                // consulting any table.
                case (int)eDeviceTypes.PoKeys55_Recovery:
                case (int)eDeviceTypes.PoKeys56U_recovery:
                case (int)eDeviceTypes.PoKeys56E_recovery:
                    return ePinCap.pinRestricted;
                case (int)eDeviceTypes.PoKeys57CNC:
                    {
                        // The table is keyed by one-based pin numbers, so pinID 0 becomes pin 1. A
                        // negative pinID yields a pin of zero or below, which matches no case and
                        // lands in default.
                        int pin = pinID + 1;
                        switch (pin)
                        {
                            // Pins 1 and 2 have full digital I/O with triggering and counting;
                            // pins 3 to 6 below keep the same extras but cannot drive outputs.
                            case 1:
                            case 2:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.triggeredInput | ePinCap.digitalCounter;
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                                return ePinCap.digitalInput | ePinCap.triggeredInput | ePinCap.digitalCounter;
                            // Pins 8, 12 and 13 are bidirectional and triggerable but, unlike
                            // their neighbours, carry no counter flag.
                            case 8:
                            case 12:
                            case 13:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.triggeredInput;
                            // Pins 9 to 11, 15 and 16 have the counter flag again on top of
                            // bidirectional triggered I/O.
                            case 9:
                            case 10:
                            case 11:
                            case 15:
                            case 16:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.triggeredInput | ePinCap.digitalCounter;
                            // Pin 14 is input-only; pins 17, 18, 21 and 22 below are output-only
                            // with no triggering.
                            case 14:
                                return ePinCap.digitalInput | ePinCap.triggeredInput;
                            case 17:
                                return ePinCap.digitalOutput;
                            case 18:
                                return ePinCap.digitalOutput;
                            // Pin 19 is an input with a counter but no output, while pin 20 has
                            // the full digital set.
                            case 19:
                                return ePinCap.digitalInput | ePinCap.triggeredInput | ePinCap.digitalCounter;
                            case 20:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.triggeredInput | ePinCap.digitalCounter;
                            case 21:
                                return ePinCap.digitalOutput;
                            case 22:
                                return ePinCap.digitalOutput;
                            // Pins 23 to 26 and 28 to 32 share one mask without counters, returned
                            // from two case groups; pin 27 is not listed and so is not available.
                            case 23:
                            case 24:
                            case 25:
                            case 26:
                            case 28:
                            case 29:
                            case 30:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.triggeredInput;
                            case 31:
                            case 32:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.triggeredInput;
                            // Pins 33 to 38 have the full digital set including counters.
                            case 33:
                            case 34:
                            case 35:
                            case 36:
                            case 37:
                            case 38:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.triggeredInput | ePinCap.digitalCounter;
                            // Pins 41 to 44 are the only ones on this model that add analog input
                            // to the full digital set; pin 45 has analog input but drops the
                            // counter. For example, pinID 40 gives pin 41 and the five-flag mask.
                            case 41:
                            case 42:
                            case 43:
                            case 44:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.analogInput | ePinCap.triggeredInput | ePinCap.digitalCounter;
                            case 45:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.analogInput | ePinCap.triggeredInput;
                            // Pin 52 is a plain input without triggering.
                            case 52:
                                return ePinCap.digitalInput;
                            // Every pin not listed, such as 7, 27, 39, 40, 46 to 51 or anything
                            // above 52, is reported as not available rather than restricted.
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                case (int)eDeviceTypes.PoKeys57Industrial:
                    {
                        int pin = pinID + 1;
                        switch (pin)
                        {
                            // Industrial pins all carry pinFunctionFixed: pins 1 to 8 are outputs
                            // and 9 to 16 are inputs, and their role is reported as fixed.
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                            case 7:
                            case 8:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 9:
                            case 10:
                            case 11:
                            case 12:
                            case 13:
                            case 14:
                            case 15:
                            case 16:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            // Pins 33 to 36 return only pinFunctionFixed, with no input, output or
                            // analog flag, so a caller testing for a usable I/O bit finds none.
                            case 33:
                            case 34:
                            case 35:
                            case 36:
                                return ePinCap.pinFunctionFixed;
                            // Pins 41 to 48 are fixed analog inputs; everything else, including 17
                            // to 32, is not available.
                            case 41:
                            case 42:
                            case 43:
                            case 44:
                            case 45:
                            case 46:
                            case 47:
                            case 48:
                                return ePinCap.analogInput | ePinCap.pinFunctionFixed;
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                case (int)eDeviceTypes.PoKeys57CNCdb25:
                    {
                        int pin = pinID + 1;
                        switch (pin)
                        {
                            // On this variant every pin from 1 to 17 is covered. Pins 1 to 9, 14,
                            // 16 and 17 are plain outputs, split over two case groups that return
                            // the same mask.
                            case 1:
                            case 14:
                            case 16:
                            case 17:
                                return ePinCap.digitalOutput;
                            case 2:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                            case 7:
                            case 8:
                            case 9:
                                return ePinCap.digitalOutput;
                            // Pins 10 to 13 and 15 are triggerable inputs; any pin from 18 upward
                            // hits default.
                            case 10:
                            case 11:
                            case 12:
                            case 13:
                            case 15:
                                return ePinCap.digitalInput | ePinCap.triggeredInput;
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                case (int)eDeviceTypes.PoPLC57NG:
                    {
                        // PoPLC57NG indexes its table by the zero-based pinID directly, with no +1
                        // conversion, and accepts only IDs 0 to 11.
                        if (pinID >= 12)
                        {
                            return ePinCap.pinNotAvailable;
                        }
                        switch (pinID)
                        {
                            // IDs 0, 1, 2, 5 and 9 have every listed flag, including a counter and
                            // 12-bit analog. ID 3 lacks the counter, and ID 4 lacks analog12bit
                            // while keeping analogInput.
                            case 0:
                            case 1:
                            case 2:
                            case 5:
                            case 9:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.analogInput | ePinCap.digitalCounter | ePinCap.analog12bit | ePinCap.alternateFunction;
                            case 3:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.analogInput | ePinCap.analog12bit | ePinCap.alternateFunction;
                            case 4:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.analogInput | ePinCap.digitalCounter | ePinCap.alternateFunction;
                            // IDs 6 to 8 are digital only and IDs 10 and 11 add a counter; all
                            // twelve IDs carry alternateFunction.
                            case 6:
                            case 7:
                            case 8:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.alternateFunction;
                            case 10:
                            case 11:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.digitalCounter | ePinCap.alternateFunction;
                        }
                        // IDs 0 to 11 all return above and IDs of 12 and up returned earlier, so
                        // only a negative pinID reaches this break. It then continues into the
                        // standard section after the outer switch.
                        break;
                    }
                case (int)eDeviceTypes.PoKeys57Utest:
                    {
                        // The test unit is listed pin by pin: 2 to 4 are outputs, 5 to 13 inputs
                        // and 14 to 17 outputs. From 18 to 29 the pins alternate, with 18, 20, 22,
                        // 24 and 27 explicitly unavailable.
                        int pin = pinID + 1;

                        switch (pin)
                        {
                            // Pin 1 is listed explicitly as unavailable, which gives the same
                            // result default would.
                            case 1:
                                return ePinCap.pinNotAvailable;
                            case 2:
                                return ePinCap.digitalOutput;
                            case 3:
                                return ePinCap.digitalOutput;
                            case 4:
                                return ePinCap.digitalOutput;
                            case 5:
                                return ePinCap.digitalInput;
                            case 6:
                                return ePinCap.digitalInput;
                            case 7:
                                return ePinCap.digitalInput;
                            case 8:
                                return ePinCap.digitalInput;
                            case 9:
                                return ePinCap.digitalInput;
                            case 10:
                                return ePinCap.digitalInput;
                            case 11:
                                return ePinCap.digitalInput;
                            case 12:
                                return ePinCap.digitalInput;
                            case 13:
                                return ePinCap.digitalInput;
                            case 14:
                                return ePinCap.digitalOutput;
                            case 15:
                                return ePinCap.digitalOutput;
                            case 16:
                                return ePinCap.digitalOutput;
                            case 17:
                                return ePinCap.digitalOutput;
                            case 18:
                                return ePinCap.pinNotAvailable;
                            case 19:
                                return ePinCap.digitalOutput;
                            case 20:
                                return ePinCap.pinNotAvailable;
                            case 21:
                                return ePinCap.digitalInput;
                            case 22:
                                return ePinCap.pinNotAvailable;
                            case 23:
                                return ePinCap.digitalInput;
                            case 24:
                                return ePinCap.pinNotAvailable;
                            case 25:
                                return ePinCap.digitalInput;
                            case 26:
                                return ePinCap.digitalOutput;
                            case 27:
                                return ePinCap.pinNotAvailable;
                            case 28:
                                return ePinCap.digitalOutput;
                            case 29:
                                return ePinCap.digitalOutput;
                            // Pins 41 to 43 are plain analog inputs without pinFunctionFixed; pins
                            // 30 to 40 and anything beyond 43 hit default.
                            case 41:
                                return ePinCap.analogInput;
                            case 42:
                                return ePinCap.analogInput;
                            case 43:
                                return ePinCap.analogInput;
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                case (int)eDeviceTypes.LiniTesterProgrammer:
                    {
                        int pin = pinID + 1;
                        switch (pin)
                        {
                            // This model marks outputs 2 to 9, 12 to 15 and 31 to 32 as fixed,
                            // while pins 11, 17 to 24 and 29 are bidirectional and not fixed.
                            case 2:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                            case 7:
                            case 8:
                            case 9:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 11:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 12:
                            case 13:
                            case 14:
                            case 15:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 17:
                            case 18:
                            case 19:
                            case 20:
                            case 21:
                            case 22:
                            case 23:
                            case 24:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 29:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 31:
                            case 32:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            // Pins 41 to 43 are fixed analog inputs; gaps such as 1, 10, 16 and 25
                            // to 28 are not available.
                            case 41:
                            case 42:
                            case 43:
                                return ePinCap.analogInput | ePinCap.pinFunctionFixed;
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                // Both calibrator variants share one table, so a change here applies to both.
                case (int)eDeviceTypes.LiniTesterCalibrator:
                case (int)eDeviceTypes.LiniTesterCalibratorRGB:
                    {
                        int pin = pinID + 1;
                        switch (pin)
                        {
                            // Only pins 16 to 24 and 27 to 32 exist here. Pins 16 and 27 to 32 are
                            // fixed outputs and 17 to 24 are bidirectional.
                            case 16:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 17:
                            case 18:
                            case 19:
                            case 20:
                            case 21:
                            case 22:
                            case 23:
                            case 24:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 27:
                            case 28:
                            case 29:
                            case 30:
                            case 31:
                            case 32:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                case (int)eDeviceTypes.X15_02_24:
                    {
                        int pin = pinID + 1;
                        switch (pin)
                        {
                            // Pins 1, 2, 5 to 12 and 27 to 30 are fixed inputs and 19 to 26 are
                            // fixed outputs; 15 to 18 are bidirectional pins without a fixed role.
                            case 1:
                            case 2:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 5:
                            case 6:
                            case 7:
                            case 8:
                            case 9:
                            case 10:
                            case 11:
                            case 12:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 15:
                            case 16:
                            case 17:
                            case 18:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 19:
                            case 20:
                            case 21:
                            case 22:
                            case 23:
                            case 24:
                            case 25:
                            case 26:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 27:
                            case 28:
                            case 29:
                            case 30:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            // Pins 41 to 47 combine both digital directions with analog input, and
                            // pin 54 (pinID 53) is bidirectional.
                            case 41:
                            case 42:
                            case 43:
                            case 44:
                            case 45:
                            case 46:
                            case 47:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.analogInput;
                            case 54:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                case (int)eDeviceTypes.SerialReader:
                    {
                        int pin = pinID + 1;
                        switch (pin)
                        {
                            // Pins 1 and 20 are bidirectional, pin 2 is a fixed input, 17 to 19
                            // are outputs and 41 is an analog input.
                            case 1:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 2:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 17:
                            case 18:
                            case 19:
                                return ePinCap.digitalOutput;
                            case 20:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 41:
                                return ePinCap.analogInput;
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                case (int)eDeviceTypes.OEM1:
                    {
                        int pin = pinID + 1;
                        switch (pin)
                        {
                            // OEM1 exposes only fixed-function pins: outputs 1, 14, 16 and 17, and
                            // inputs 10 to 13 and 54.
                            case 1:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 10:
                            case 11:
                            case 12:
                            case 13:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 14:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 16:
                            case 17:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 54:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                case (int)eDeviceTypes.SmartLightGateway:
                    {
                        int pin = pinID + 1;
                        switch (pin)
                        {
                            // Pins 1 to 4 are fixed inputs, 5 and 6 fixed outputs, and 41 to 43
                            // fixed analog inputs.
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 5:
                            case 6:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 41:
                            case 42:
                            case 43:
                                return ePinCap.analogInput | ePinCap.pinFunctionFixed;
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                case (int)eDeviceTypes.PoRotator:
                    {
                        int pin = pinID + 1;
                        switch (pin)
                        {
                            // PoRotator mixes fixed inputs (1, 2, 5, 6, 9 to 11, 14 to 16, 19, 52)
                            // and fixed outputs (17, 21, 22). It also has inputs 3 and 4 without a
                            // fixed role, and bidirectional pins 8, 12, 13, 18, 20, 23 to 26 and
                            // 28 to 38.
                            case 1:
                            case 2:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 3:
                            case 4:
                                return ePinCap.digitalInput;
                            case 5:
                            case 6:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 8:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 9:
                            case 10:
                            case 11:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 12:
                            case 13:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 14:
                            case 15:
                            case 16:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 17:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 18:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 19:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 20:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 21:
                            case 22:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 23:
                            case 24:
                            case 25:
                            case 26:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            case 28:
                            case 29:
                            case 30:
                            case 31:
                            case 32:
                            case 33:
                            case 34:
                            case 35:
                            case 36:
                            case 37:
                            case 38:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            // Pins 41 to 45 add analog input to both digital directions; pins 7,
                            // 27, 39, 40 and 46 to 51 fall to default.
                            case 41:
                            case 42:
                            case 43:
                            case 44:
                            case 45:
                                return ePinCap.digitalInput | ePinCap.digitalOutput | ePinCap.analogInput;
                            case 52:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                case (int)eDeviceTypes.PoKeys57CNCpro4x25:
                    {
                        int pin = pinID + 1;
                        switch (pin)
                        {
                            // Most listed pins on this variant are fixed inputs. Only 17 and 20
                            // are fixed outputs, and 31 to 38 are bidirectional pins without a
                            // fixed role.
                            case 8:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 12:
                            case 13:
                            case 14:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 16:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 17:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 18:
                            case 19:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 20:
                                return ePinCap.digitalOutput | ePinCap.pinFunctionFixed;
                            case 23:
                            case 24:
                            case 25:
                            case 26:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 28:
                            case 29:
                            case 30:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            case 31:
                            case 32:
                            case 33:
                            case 34:
                            case 35:
                            case 36:
                            case 37:
                            case 38:
                                return ePinCap.digitalInput | ePinCap.digitalOutput;
                            // Pins 41 to 44 are fixed and read both digitally and as analog, but
                            // they have no output flag.
                            case 41:
                            case 42:
                            case 43:
                            case 44:
                                return ePinCap.digitalInput | ePinCap.analogInput | ePinCap.pinFunctionFixed;
                            case 52:
                                return ePinCap.digitalInput | ePinCap.pinFunctionFixed;
                            default:
                                return ePinCap.pinNotAvailable;
                        }
                    }
                case (int)eDeviceTypes.PoPLC:
                    {
                        // PoPLC returns restricted, not unavailable, for IDs above 27. It uses
                        // zero-based ranges: 0 to 7 are analog with alternate function, 8 to 18
                        // counting inputs and 19 to 27 outputs.
                        if (pinID > 27)
                        {
                            return ePinCap.pinRestricted;
                        }
                        if (pinID < 8)
                        {
                            // Because ret began as pinRestricted, each mask returned here is that
                            // value ORed with the range flags. A negative pinID also satisfies
                            // pinID < 8 and lands here.
                            ret |= ePinCap.analogInput | ePinCap.alternateFunction;
                        }
                        else if (pinID < 19)
                        {
                            // Example: pinID 10 is not below 8 but is below 19, so the result is
                            // pinRestricted | digitalInput | triggeredInput | digitalCounter.
                            ret |= ePinCap.digitalInput | ePinCap.triggeredInput | ePinCap.digitalCounter;
                        }
                        else
                        {
                            ret |= ePinCap.digitalOutput;
                        }
                        return ret;
                    }
                default:
                    // Any device type without a table, including PoKeys55v1 and other models not
                    // listed above, continues into the shared section.
                    break;
            }
            // START Standard section
            ret = ePinCap.digitalInput | ePinCap.triggeredInput;
            // The standard mask starts as input with triggering. The one exception is pinID 12 on
            // PoKeys55v1, which is restricted and returns before the output flag is added.
            if (deviceType == (int)eDeviceTypes.PoKeys55v1 && pinID == 12)
            {
                return ePinCap.pinRestricted;
            }
            // No upper bound on pinID is checked here, so any ID not excluded above gets at least
            // input, triggering and output.
            ret |= ePinCap.digitalOutput;
            // The analog range depends on the numeric device type: below 10, pinIDs 42 to 46 (pins
            // 43 to 47) are analog; otherwise 40 to 46 (pins 41 to 47). For example, pinID 41
            // gains analogInput on a type of 10 or more but not on a lower one.
            if (deviceType < 10)
            {
                if (pinID >= 42 && pinID <= 46) ret |= ePinCap.analogInput;
            }
            else
            {
                if (pinID >= 40 && pinID <= 46) ret |= ePinCap.analogInput;
            }
            // Only when the device reports DAC output support does pinID 42 (pin 43) also gain
            // analogOutput. It adds to the analog input bit that pinID 42 gets in both ranges
            // rather than replacing it.
            if (CheckSupport(ePoKeysDeviceSupport.DACOutput))
            {
                if (pinID == 42)
                {
                    ret |= ePinCap.analogOutput;
                }
            }
            return ret;
        }

    }

}
