/*
 * Turns a mileage value into rotations of five rolling digit wheels, with a sixth wheel held at a
 * fixed angle. The mileage is added to a starting reading and capped at 99999.9. For each wheel,
 * ExtractDesiredValue isolates the part of the value that wheel shows, and GetValueForDigit turns
 * that into a wheel position that only rolls during the carry from the wheel below.
 */
using UnityEngine;
using System.Globalization;

public class BusOdometer
{
    float _initialOdometerReading;

    Transform[] _digitPlaces = new Transform[6];
        
    public BusOdometer(float initialReading, Transform fraction, Transform ones, Transform tens, Transform hundreds, 
                    Transform thousands, Transform tensThousands)
    {
        _initialOdometerReading = initialReading;
        _digitPlaces[0] = fraction;
        _digitPlaces[1] = ones;
        _digitPlaces[2] = tens;
        _digitPlaces[3] = hundreds;
        _digitPlaces[4] = thousands;
        _digitPlaces[5] = tensThousands;

        SetValue(initialReading);
    }

    const float X_ROTATION_DEGREES_PER_DIGIT = -36f; // The amount of rotation to display the next higher digit on a specific odometer part

    public void SetValue(float milesTraveled)
    {
        // Each step is -36 degrees. The tenths wheel uses the fractional part times ten steps, so
        // 0.3 turns it -108 degrees.
        milesTraveled = Mathf.Clamp(_initialOdometerReading + milesTraveled, 0, 99999.9f);

        _digitPlaces[0].localRotation = Quaternion.Euler(ExtractDesiredValue(0, milesTraveled) * X_ROTATION_DEGREES_PER_DIGIT * 10, 0, 0);
        _digitPlaces[1].localRotation = Quaternion.Euler(ExtractDesiredValue(1, milesTraveled) * X_ROTATION_DEGREES_PER_DIGIT, 0, 0);
        _digitPlaces[2].localRotation = Quaternion.Euler(ExtractDesiredValue(2, milesTraveled) * X_ROTATION_DEGREES_PER_DIGIT, 0, 0);
        _digitPlaces[3].localRotation = Quaternion.Euler(ExtractDesiredValue(3, milesTraveled) * X_ROTATION_DEGREES_PER_DIGIT, 0, 0);
        _digitPlaces[4].localRotation = Quaternion.Euler(ExtractDesiredValue(4, milesTraveled) * X_ROTATION_DEGREES_PER_DIGIT, 0, 0);
        _digitPlaces[5].localRotation = Quaternion.Euler(-270, 0, 0);
    }

    /// <summary>
    /// A wheel stays on its whole digit until the fraction passes 0.9, 0.99, 0.999 and so on for
    /// higher places. It then rolls across the remaining gap. For the ones wheel, 9.95 gives 9 +
    /// 0.05/0.1 = 9.5.
    /// </summary>
    float GetValueForDigit(int digit, float digitValue)
    {
        string transitionMark = "0.";
        for(int i = 0; i < digit; i++)
            transitionMark += "9";

        var transitionMarkValue = float.Parse(transitionMark, CultureInfo.InvariantCulture);
        if (digitValue - Mathf.Floor(digitValue) < transitionMarkValue)
            return Mathf.Floor(digitValue);

        return Mathf.Floor(digitValue) + (digitValue - Mathf.Floor(digitValue) - transitionMarkValue) / (1 - transitionMarkValue);
    }

    /// <summary>
    /// Tenths take the raw fraction, ones take value mod 10, and higher places divide by
    /// 10^(digit-1). Formatting with five decimals and keeping one character before the point
    /// leaves that place's digit and fraction: for 109.3 at digit 2, 10.93 becomes 0.93, which
    /// gives 0 below the 0.99 mark.
    /// </summary>
    float ExtractDesiredValue(int digit, float value)
    {
        switch (digit)
        {
            case 0:
                return value - Mathf.Floor(value);
            case 1:
                value = value % 10;
                break;
            default:
                value = value / Mathf.Pow(10, digit-1);
                break;
        }

        // transform the value to a string and compare with other strings to reconstruct parts of the value
        var valAsString = value.ToString("0.00000", CultureInfo.InvariantCulture);
        valAsString = valAsString.Substring(valAsString.IndexOf('.') - 1, valAsString.Length - valAsString.IndexOf('.') + 1);
        return GetValueForDigit(digit, float.Parse(valAsString, CultureInfo.InvariantCulture));
    }
}
