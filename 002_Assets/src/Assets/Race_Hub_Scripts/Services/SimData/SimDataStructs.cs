/*
 * Value types that hold race length settings and numbers and times together with their display
 * rules. RaceLength stores a lap count, a time limit or both, each with a flag set only for a
 * positive value. CustomInt and CustomDouble wrap a number with sign and decimal preferences;
 * their width-limited ToString overloads cut the text from the right to a character budget.
 * CustomTimes splits a time into days, hours, minutes, seconds and milliseconds when constructed,
 * keeps the sign only in totalTimeInMS, and formats either freely or within a width, showing dash
 * placeholders when the value was never set.
 */
using System;
using System.Globalization;
using static UnityEngine.UI.Image;

namespace Race_Hub_Scripts.Services.SimData
{ 
    /// <summary>
    /// A non-positive count or time is stored as 0 or an empty CustomTimes with its flag false; the
    /// third constructor can set both flags.
    /// </summary>
    public struct RaceLength
    {
        public int lapDuration;
        public CustomTimes timeDuration;
        public bool lapBased;
        public bool timeBased;

        /// <summary>
        /// Example: RaceLength(0) gives lapDuration 0 and both flags false, a race with no known
        /// length.
        /// </summary>
        public RaceLength(int totalLaps)
        {
            if (totalLaps > 0)
            {
                lapDuration = totalLaps;
                lapBased = true;
            }
            else
            {
                lapDuration = 0;
                lapBased = false;
            }
            timeDuration = new CustomTimes();
            timeBased = false;
        }

        /// <summary>
        /// Uses totalTimeInMS, so a negative time counts as no time limit.
        /// </summary>
        public RaceLength(CustomTimes totalTime)
        {
            lapDuration = 0;
            lapBased = false;
            if (totalTime.totalTimeInMS > 0)
            {
                timeDuration = totalTime;
                timeBased = true;
            }
            else
            {
                timeDuration = new CustomTimes();
                timeBased = false;
            }
        }

        public RaceLength(int totalLaps, CustomTimes totalTime)
        {
            if (totalLaps > 0)
            {
                lapDuration = totalLaps;
                lapBased = true;
            }
            else
            {
                lapDuration = 0;
                lapBased = false;
            }

            if (totalTime.totalTimeInMS > 0)
            {
                timeDuration = totalTime;
                timeBased = true;
            }
            else
            {
                timeDuration = new CustomTimes();
                timeBased = false;
            }
        }

    }

    /// <summary>
    /// Immutable: both properties are set only by the constructors.
    /// </summary>
    public struct CustomInt
    {
        public int val
        {
            get;
        }

        public bool signOn
        {
            get;
        }


        /// <summary>
        /// The plus is added only for positive values with signOn; zero stays "0" and negatives
        /// keep their own minus.
        /// </summary>
        public override string ToString()
        {
            string formatStr = val.ToString("0", CultureInfo.InvariantCulture);
            if (val > 0 && signOn)
            {
                formatStr = "+" + formatStr;
            }
            return formatStr;
        }

        /// <summary>
        /// showSign 0 defers to signOn, a positive value forces the plus, a negative one suppresses
        /// it. The text is cut, not padded: val 12345 with totalDigits 3 gives "123", and with a
        /// plus "+12".
        /// </summary>
        public string ToString(int totalDigits, int showSign = 0)
        {
            string formatStr = val.ToString("0", CultureInfo.InvariantCulture);
            if (val > 0)
            {
                bool showPlus = false;
                if (showSign == 0 && signOn || showSign > 0)
                {
                    showPlus = true;
                }
                if (showPlus)
                {
                    formatStr = "+" + formatStr;
                }
            }

            if (totalDigits < formatStr.Length)
            {
                formatStr = formatStr.Substring(0, totalDigits);
            }
            return formatStr;
        }

        public CustomInt(int value, bool showSign = false)
        {
            signOn = showSign;
            val = value;
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer with ties to even (2.5 gives 2, 3.5 gives
        /// 4) and throws OverflowException outside the int range.
        /// </summary>
        public CustomInt(double value, bool showSign = false)
        {
            signOn = showSign;
            val = Convert.ToInt32(value);
        }

    }

    public struct CustomDouble
    {
        public double val 
        {
            get;
        }

        /// <summary>
        ///  -1: No decimal
        ///   0: Do not override
        ///   1: tenth
        ///   2: hundreth
        ///   3: thousandth
        /// </summary>
        public sbyte dec
        {
            get;
            set;
        }

        public bool signOn
        {
            get;
        }

        /// <summary>
        /// dec of 3 or more gives three places, 2 gives two, 1 gives one, 0 or negative none.
        /// Example: val 1.256, dec 2 gives "1.26"; with signOn, "+1.26".
        /// </summary>
        public override string ToString()
        {
            string formatStr = "0";
            if (dec >= 3)
            {
                formatStr = formatStr + ".000";
            }
            else if (dec == 2)
            {
                formatStr = formatStr + ".00";
            }
            else if (dec > 0)
            {
                formatStr = formatStr + ".0";
            }

            if (val > 0 && signOn)
            {
                formatStr = "+" + formatStr;
            }

            return val.ToString(formatStr, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The whole number is formatted first; if it is shorter than totalDigits, decimals are
        /// added up to the room left after the point. Example: val 3.14159, totalDigits 6, dec 3:
        /// "3" leaves 6 - 2 = 4 places, three are wanted, giving "3.142". A longer whole number is
        /// cut to totalDigits; an exact fit is returned unchanged. decimalDigits below zero returns
        /// the whole number, zero defers to dec.
        /// </summary>
        public string ToString(int totalDigits, int showSign = 0, int decimalDigits = 0)
        {
            string formatStr = "0";
            if(val > 0)
            {
                bool showPlus;
                if (showSign == 0)
                {
                    showPlus = signOn;
                }
                else if (showSign > 0)
                {
                    showPlus = true;
                }
                else
                {
                    showPlus = false;
                }
                if (showPlus)
                {
                    formatStr = "+" + formatStr;
                }
            }
            string retStr = val.ToString(formatStr);
            if (retStr.Length < totalDigits)
            {
                if(decimalDigits < 0)
                {
                    return retStr;
                }

                // The extra 1 reserves room for the decimal point.
                int decRest = totalDigits - (retStr.Length + 1);
                if (decRest > 0)
                {
                    int decToShow;
                    if (decimalDigits == 0)
                    {
                        decToShow = dec;
                    }
                    else
                    {
                        decToShow = decimalDigits;
                    }
                    if (decToShow > decRest)
                    {
                        decToShow = decRest;
                    }
                    if (decToShow > 0)
                    {
                        formatStr = formatStr + "." + new string('0', decToShow);
                    }
                    retStr = val.ToString(formatStr, CultureInfo.InvariantCulture);
                }
            }
            else if (retStr.Length > totalDigits)
            {
                return retStr.Substring(0, totalDigits);
            }
            return retStr;
        }

        public CustomDouble(double value, bool showSign = false, sbyte decimalDigits = 0)
        {
            // Infinity and NaN are stored as 0, so formatting always yields digits.
            if (Double.IsInfinity(value) || Double.IsNaN(value))
            {
                val = 0;
            }
            else
            {
                val = value;
            }
            dec = decimalDigits;
            signOn = showSign;
        }

    }

    /// <summary>
    /// The parts are magnitudes and the sign lives only in totalTimeInMS. isSet is false only for
    /// the TimeType constructor and a default instance; with a zero total these format as dash
    /// placeholders.
    /// </summary>
    public struct CustomTimes
    {
        public int totalTimeInMS
        {
            get;
        }

        public byte days
        {
            get;
        }

        public byte hours
        {
            get;
        }

        public byte minutes
        {
            get;
        }

        public byte seconds
        {
            get;
        }

        public short milliseconds
        {
            get;
        }

        public bool inValid
        {
            get;
            set;
        }

        public sbyte dec
        {
            get;
            set;
        }   // -1: no decimal, 0: off, 1: tenth, 2: hundreth, 3: thousandth

        public bool showsign
        {
            get;
        }

        public bool isSet
        {
            get;
        }

        public TimeType timeType
        {
            get;
        }

        /// <summary>
        /// Higher units appear only when nonzero, and once one is printed every lower unit is
        /// padded to two digits. Example: 83.456 s with dec 3: no days or hours, minutes 1 gives
        /// "1:", seconds "23.", milliseconds "456", result "1:23.456".
        /// </summary>
        public override string ToString()
        {
            if (!isSet && totalTimeInMS == 0)
            {
                // Lap times get the longer mask with a minutes field.
                return timeType == TimeType.isLap ? "-:--.---" : "-.---";
            }

            string retStr = "";
            if (days > 0)
            {
                retStr = retStr + days + "d";
            }

            if (hours > 0 || retStr != "")
            {
                retStr = retStr + hours + "h";
            }

            if (minutes > 9 || retStr != "")
            {
                retStr = retStr + minutes.ToString("00") + ":";
            }
            else if (minutes > 0)
            {
                retStr = retStr + minutes + ":";
            }

            if (seconds > 9 || retStr != "")
            {
                retStr = retStr + seconds.ToString("00") + ".";
            }
            else
            {
                retStr = retStr + seconds + ".";
            }

            if (dec >= 0)
            {
                string remainder;
                if (dec == 1)
                {
                    // Milliseconds are truncated, not rounded: 456 ms gives "4" for dec 1 and "45"
                    // for dec 2.
                    remainder = (milliseconds / 100).ToString("0");
                }
                else if (dec == 2)
                {
                    remainder = (milliseconds / 10).ToString("00");
                }
                else
                {
                    remainder = milliseconds.ToString("000");
                }

                // dec above 3 still prints three digits, since remainder is never longer than
                // three.
                if (remainder.Length > dec)
                {
                    remainder = remainder.Substring(0, dec);
                }
                retStr += remainder;
            }

            // The sign comes from totalTimeInMS because every part was stored as a magnitude.
            if (totalTimeInMS < 0)
            {
                retStr = "-" + retStr;
            }
            else if (totalTimeInMS > 0 && showsign)
            {
                retStr = "+" + retStr;
            }


            return retStr;
        }

        /// <summary>
        /// Each unit is added only while it and its separator still fit in totalDigits; otherwise
        /// the string is returned as built so far. Example: 83.456 s, dec 3, totalDigits 8: "1:",
        /// then "1:23.", then min(3, 8 - 5) = 3 places gives "1:23.456"; with totalDigits 6 only
        /// one place fits, "1:23.4".
        /// </summary>
        public string ToString(int totalDigits, int decimalDigits = 0)
        {
            if (!isSet && totalTimeInMS == 0)
            {
                // Dash masks shrink with the width so the placeholder never takes more than
                // totalDigits characters, except the single dash at the smallest widths.
                if(timeType == TimeType.isLap)
                {
                    if(totalDigits > 7)
                    {
                        return "-:--.---";
                    }
                    else if(totalDigits > 5)
                    {
                        return "--.---";
                    }
                    else if (totalDigits > 4)
                    {
                        return "-.---";
                    }
                    else
                    {
                        return "-";
                    }
                }
                else
                {
                    if (totalDigits > 4)
                    {
                        return "-.---";
                    }
                    else if (totalDigits > 3)
                    {
                        return "-.--";
                    }
                    else if (totalDigits > 2)
                    {
                        return "-.-";
                    }
                    else if (totalDigits > 1)
                    {
                        return "-";
                    }
                    else
                    {
                        return "-";
                    }
                }
            }
            int decToShow;
            // Zero defers to dec, a negative value means no decimals, and anything above 3 is
            // clamped to milliseconds.
            if(decimalDigits == 0)
            {
                decToShow = dec;
            }
            else if(decimalDigits < 0)
            {
                decToShow = 0;
            }
            else if (decimalDigits >= 3)
            {
                decToShow = 3;
            }
            else
            {
                decToShow = decimalDigits;
            }


            string retStr = "";
            if (totalTimeInMS < 0)
            {
                retStr = "-";
            }
            else if (showsign)
            {
                retStr = "+";
            }

            if (days > 0)
            {
                retStr += days;
                if (retStr.Length + 2 < totalDigits)
                {
                    retStr = retStr + "d";
                }
                else
                {
                    if (retStr.Length < totalDigits)
                    {
                        retStr = retStr + "d";
                    }
                    return retStr;
                }
            }
            
            // A lone sign is not a higher unit, so it must not force hours or padded minutes to
            // appear.
            if (hours > 0 || (retStr != "" && retStr != "-" && retStr != "+"))
            {
                retStr += hours;
                if (retStr.Length + 2 < totalDigits)
                {
                    retStr = retStr + "h";
                }
                else
                {
                    if (retStr.Length < totalDigits)
                    {
                        retStr = retStr + "h";
                    }
                    return retStr;
                }
            }

            if (minutes > 9 || (retStr != "" && retStr != "-" && retStr != "+"))
            {
                retStr = retStr + minutes.ToString("00");
                if (retStr.Length + 2 < totalDigits)
                {
                    retStr = retStr + ":";
                }
                else
                {
                    return retStr;
                }
            }
            else if (minutes > 0)
            {
                retStr = retStr + minutes;
                if (retStr.Length + 2 < totalDigits)
                {
                    retStr = retStr + ":";
                }
                else
                {
                    return retStr;
                }
            }
            int decsUpToShow;
            // Seconds are always written; the point is added only if at least one decimal fits and
            // is wanted.
            if (seconds > 9 || (retStr != "" && retStr != "-" && retStr != "+"))
            {
                retStr = retStr + seconds.ToString("00");
                if (retStr.Length + 1 < totalDigits && decToShow > 0)
                {
                    retStr = retStr + ".";
                    decsUpToShow = Math.Min(decToShow, totalDigits - retStr.Length);
                }
                else
                {
                    return retStr;
                }
            }
            else
            {
                retStr = retStr + seconds;
                if (retStr.Length + 1 < totalDigits  && decToShow > 0)
                {
                    retStr = retStr + ".";
                    decsUpToShow = Math.Min(decToShow, totalDigits - retStr.Length);
                }
                else
                {
                    return retStr;
                }
            }

            if (decsUpToShow > 0)
            {
                string remainder;
                if (decsUpToShow == 3)
                {
                    remainder = milliseconds.ToString("000");
                }
                else if (decsUpToShow == 2)
                {
                    remainder = (milliseconds / 10).ToString("00");
                }
                else
                {
                    remainder = (milliseconds / 100).ToString("0");
                }

                if (remainder.Length > decsUpToShow)
                {
                    remainder = remainder.Substring(0, decsUpToShow);
                }
                retStr = retStr + remainder;
            }



            return retStr;
        }

        /// <summary>
        /// Creates an unset placeholder; delta times show their sign by default.
        /// </summary>
        public CustomTimes(TimeType type, sbyte decimals = 3)
        {
            timeType = type;
            isSet = false;
            dec = decimals;
            if (timeType == TimeType.isdelta)
            {
                showsign = true;
            }
            else
            {
                showsign = false;
            }
            totalTimeInMS = 0;
            inValid = false;
            days = 0;
            hours = 0;
            minutes = 0;
            seconds = 0;
            milliseconds = 0;
        }

        public CustomTimes(double timeinseconds, bool invalidated = false, sbyte decimalDigits = 3, bool alwaysShowSign = false, TimeType type = TimeType.other)
        {
            if (Double.IsInfinity(timeinseconds) || Double.IsNaN(timeinseconds))
            {
                timeinseconds = 0;
            }
            isSet = true;
            timeType = type;
            dec = decimalDigits;
            showsign = alwaysShowSign;
            // Convert.ToInt32 rounds to whole milliseconds and throws OverflowException for times
            // beyond the int range of milliseconds, about 24.8 days.
            totalTimeInMS = Convert.ToInt32(timeinseconds * 1000d);
            inValid = invalidated;

            if (timeinseconds < 0)
            {
                timeinseconds = Math.Abs(timeinseconds);
            }
            
            // Rounding to whole milliseconds before the split keeps a value like 59.9996 s from
            // yielding 59 s and 1000 ms. Example: -83.456 gives totalTimeInMS -83456 and parts 0
            // d, 0 h, 1 min, 23 s, 456 ms.
            timeinseconds = Math.Round(timeinseconds * 1000d) / 1000d;
            days = (byte)((double)timeinseconds / 86400);
            if (days > 0)
            {
                timeinseconds = timeinseconds - days * 86400;
            }

            hours = (byte)((double)timeinseconds / 3600);
            if (hours > 0)
            {
                timeinseconds = timeinseconds - hours * 3600;
            }

            minutes = (byte)((double)timeinseconds / 60);
            if (minutes > 0)
            {
                timeinseconds = timeinseconds - minutes * 60;
            }

            seconds = (byte)((double)timeinseconds);
            if (seconds > 0)
            {
                timeinseconds = timeinseconds - seconds;
            }

            // Whatever fraction remains after removing whole seconds becomes milliseconds, rounded
            // by Convert.ToInt16.
            milliseconds = Convert.ToInt16(timeinseconds * 1000);
        }

        public CustomTimes(uint timeInMSuint, bool invalidated = false, sbyte decimalDigits = 3, bool alwaysShowSign = false, TimeType type = TimeType.other)
        {
            timeType = type;
            isSet = true;
            dec = decimalDigits;
            showsign = alwaysShowSign;
            // Convert.ToInt32 throws OverflowException for values above int.MaxValue.
            int timeinMilliseconds = Convert.ToInt32(timeInMSuint);
            totalTimeInMS = timeinMilliseconds;
            inValid = invalidated;
            
            // Integer division peels off each unit: 3,723,004 ms gives 1 h, 2 min, 3 s, 4 ms.
            days = (byte)(timeinMilliseconds / 86400000);
            if (days > 0)
            {
                timeinMilliseconds = timeinMilliseconds - days * 86400000;
            }

            hours = (byte)(timeinMilliseconds / 3600000);
            if (hours > 0)
            {
                timeinMilliseconds = timeinMilliseconds - hours * 3600000;
            }

            minutes = (byte)(timeinMilliseconds / 60000);
            if (minutes > 0)
            {
                timeinMilliseconds = timeinMilliseconds - minutes * 60000;
            }

            seconds = (byte)(timeinMilliseconds / 1000);
            if (seconds > 0)
            {
                timeinMilliseconds = timeinMilliseconds - seconds * 1000;
            }

            milliseconds = (short)timeinMilliseconds;
        }

        /// <summary>
        /// Same split as the uint constructor, done on the absolute value so the parts stay
        /// non-negative while totalTimeInMS keeps the sign.
        /// </summary>
        public CustomTimes(int timeinMilliseconds, bool invalidated = false, sbyte decimalDigits = 3, bool alwaysShowSign = false, TimeType type = TimeType.other)
        {
            timeType = type;
            isSet = true;
            dec = decimalDigits;
            showsign = alwaysShowSign;
            totalTimeInMS = timeinMilliseconds;
            inValid = invalidated;
            if (timeinMilliseconds < 0)
            {
                timeinMilliseconds = Math.Abs(timeinMilliseconds);
            }

            days = (byte)(timeinMilliseconds / 86400000);
            if (days > 0)
            {
                timeinMilliseconds = timeinMilliseconds - days * 86400000;
            }

            hours = (byte)(timeinMilliseconds / 3600000);
            if (hours > 0)
            {
                timeinMilliseconds = timeinMilliseconds - hours * 3600000;
            }

            minutes = (byte)(timeinMilliseconds / 60000);
            if (minutes > 0)
            {
                timeinMilliseconds = timeinMilliseconds - minutes * 60000;
            }

            seconds = (byte)(timeinMilliseconds / 1000);
            if (seconds > 0)
            {
                timeinMilliseconds = timeinMilliseconds - seconds * 1000;
            }

            milliseconds = (short)timeinMilliseconds;
        }

        /// <summary>
        /// Only the time of day is kept; the date is dropped and days stays 0. dec -1 means no
        /// decimals. totalTimeInMS is first set to 0 because a struct constructor may read its own
        /// properties only after every field is assigned; it is then rebuilt from the parts, for
        /// example 13:05:09.250 gives 47,109,250 ms.
        /// </summary>
        public CustomTimes(DateTime datetime)
        {
            timeType = TimeType.other;
            isSet = true;
            dec = -1;
            showsign = false;
            totalTimeInMS = 0;
            inValid = false;
            days = 0;
            hours = (byte)datetime.Hour;
            minutes = (byte)datetime.Minute;
            seconds = (byte)datetime.Second;
            milliseconds = (short)datetime.Millisecond;
            totalTimeInMS = ((hours * 60 + minutes) * 60 + seconds) * 1000 + milliseconds;
        }
    }

} //End of namespace Race_Hub_Scripts.Services.SimData
