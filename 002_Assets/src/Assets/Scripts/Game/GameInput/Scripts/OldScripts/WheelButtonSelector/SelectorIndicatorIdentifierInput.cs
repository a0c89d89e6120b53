namespace UI.WheelButtonSelector
{
    //Which indicator of a wheel button selector lights up: a direction, a position, a button or an analog value
    public enum SelectorIndicatorIdentifierInput
    {
        NONE,
        BUTTON,
        BUTTON2,
        ANALOG,
        UP,
        DOWN,
        LEFT,
        RIGHT,
        UP_LEFT,
        UP_RIGHT,
        DOWN_LEFT,
        DOWN_RIGHT,
        TURNLEFT,
        TURNRIGHT,
        POSITION0,
        POSITION1,
        POSITION2,
        POSITION3,
        POSITION4,
        POSITION5,
        POSITION6,
        POSITION7,
        POSITION8,
        POSITION9,
        POSITION10,
        POSITION11,
    }
}
