namespace UI.WheelButtonSelector
{
    //The kind of control on a steering wheel that a selector button stands for
    public enum WheelButtonType
    {
        NONE,
        BUTTON,
        PADDLE,
        PADDLEBUTTON,
        PADDLEANALOG,
        HAT,
        KINKYSWITCH,
        ROCKERSWITCH,
        ROTARY,
        THUMBENCODER,
    }
}
