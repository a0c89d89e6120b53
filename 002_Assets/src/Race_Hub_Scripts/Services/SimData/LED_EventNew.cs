/*
 * Names the car events the shift lights can react to, numbered from zero in declaration order;
 * NumberOfLEDEvents comes last, so its value, 25, is the count of the events before it.
 */
namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>Events of the car that the shift lights can show.</summary>
    public enum LED_EventNew
    {
        OSP,
        PitLimiter,
        Car_Left,
        Car_Right,
        isOverheating,
        Lowfuel,
        ABS_Active,
        TC_Active,
        ESP_Active,
        DRS_Active,
        DRS_Allowed,
        DRS_NextZone,
        LockUp_FL,
        LockUp_FR,
        LockUp_RL,
        LockUp_RR,
        HandBrake,
        Engine_Off,
        Ignition_Off,
        Left_Indicator,
        Right_Indicator,
        HeadLights,
        LowBeam,
        HighBeam,
        ParkingLights,
        NumberOfLEDEvents,
    }
}
