/*
 * Holds the geometry behind a left/right proximity check for other cars. CheckCarLeftAndRight
 * skips opponents that are too far away in height or on either ground axis. For each remaining
 * opponent it rotates a car-sized rectangle by the opponent's heading, moves it to the offset from
 * the player, and rotates it back by the player's heading into the player's frame. It then tests
 * the box against two side zones, and it writes the two flags to GlobalSimData as Car_Left and
 * Car_Right LED events. SetCarDimensions rescales the zones and the distance cutoff, and all
 * working values live in static fields shared by every call.
 */
using Assets.Race_Hub_Scripts.Services.SimData.SimClasses;
using Race_Hub_Scripts.Services.SimData;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Numerics;

namespace Race_Hub_Scripts.Services.Helpers
{
    public static class CoordinateSystem
    {
        /// <summary>
        /// The result is the X and Z parts of the rotation matrix's third column, so it gives the
        /// world X and Z of the local forward axis. The quaternion is renormalized only when its
        /// squared norm is more than 1% away from 1. Identity (0,0,0,1) gives (0,1), and a 90° turn
        /// about Y, (0,0.7071,0,0.7071), gives (1,0).
        /// </summary>
        public static Vector2 Get2DForwardVectorFromQuat(PMR_ConversionHelper.UDPQuat q)
        {
            float x = q.x;
            float y = q.y;
            float z = q.z;
            float w = q.w;
            float normSq = x * x + y * y + z * z + w * w;
            if (normSq < 0.99f || normSq > 1.01f)
            {
                float norm = (float)Math.Sqrt(normSq);
                x /= norm; y /= norm; z /= norm; w /= norm;
            }
            // Vorwärtsrichtung im Weltkoordinatensystem: Rz = (2*(x*z + w*y), 1 - 2*(x*x + y*y))
            float forwardX = 2f * (x * z + w * y);
            float forwardY = 1f - 2f * (x * x + y * y);
            return new Vector2(forwardX, forwardY);
        }

        /// <summary>
        /// The result is in degrees in the range (-180, 180], measured from +X toward +Y. For
        /// example, (0,0) to (0,1) gives 90 and (0,0) to (-1,0) gives 180.
        /// </summary>
        public static float GetAngleOfLineBetweenTwoPoints(float p1X, float p1Y, float p2X, float p2Y)
        {
            return (float)(Math.Atan2(p2Y - p1Y, p2X - p1X) * (180f / Math.PI));
        }

        /// <summary>
        /// This always equals opponentAxeVal minus playerAxeVal, so it is positive when the
        /// opponent has the larger value. For example, player 5 and opponent 2 gives 3 before the
        /// sign flip and -3 after it.
        /// </summary>
        public static float GetRelativeAxePosition(float playerAxeVal, float opponentAxeVal)
        {
            float ret = Math.Max(playerAxeVal, opponentAxeVal) - Math.Min(playerAxeVal, opponentAxeVal);
            if (playerAxeVal > opponentAxeVal)
            {
                ret = -ret;
            }
            return ret;
        }

        /// <summary>
        /// These defaults match SetCarDimensions(2, 4.4). The car is 2 wide and 4.4 long around the
        /// origin, and each side zone is 6 wide and sits directly next to it.
        /// </summary>
        private static RectangleF otherCar = new RectangleF(-1f, -2.2f, 2f, 4.4f);
        private static RectangleF leftSide = new RectangleF(-7f, -2.2f, 6f, 4.4f);
        private static RectangleF rightSide = new RectangleF(1f, -2.2f, 6f, 4.4f);

        private static GraphicsPath gpOpponent = new GraphicsPath();

        /// <summary>
        /// With the defaults, the half sizes are 1 and 2.2, each side zone is 6 wide and
        /// distanceMin is 10. The left zone then spans x -7..-1 and the right zone spans x 1..7,
        /// which reproduces the field initializers.
        /// </summary>
        public static void SetCarDimensions(float CarWidth = 2f, float CarLength = 4.4f)
        {
            // Punkt (0,0) soll vertikal in der Mitte liegen => x negativer Car-Halbwert
            float McarWidth = CarWidth / 2;
            float McarLength = CarLength / 2;
            // setze die Abmaße seitlich
            float sideWidth = CarWidth * 3;
            distanceMin = CarWidth * 5;
            otherCar = new RectangleF(-McarWidth, -McarLength, CarWidth, CarLength);
            leftSide = new RectangleF(-McarWidth - sideWidth, -McarLength, sideWidth, CarLength);
            rightSide = new RectangleF(McarWidth, -McarLength, sideWidth, CarLength);
        }

        /// <summary>
        /// Angle is settable because CheckCarLeftAndRight normalizes it in place, on the objects
        /// the caller passes in.
        /// </summary>
        public class CarCoordinates
        {
            public CarCoordinates(float x, float y, float z, float? angle = null)
            {
                X = x;
                Y = y;
                Z = z;
                Angle = angle;
            }

            public float X { get; }
            public float Y { get; }
            public float Z { get; }

            public float? Angle { get; set; }
        }
        /// <summary>
        /// This is the cutoff used on each axis, so opponents are kept inside a square of side
        /// 2·distanceMin and not a circle.
        /// </summary>
        private static float distanceMin = 10f;
        private static bool[] CarLeftAndRight;

        private static Matrix m;
        private static float diffZ;
        private static float relativeX;
        private static float relativeY;

        public static bool[] CheckCarLeftAndRight(CarCoordinates playerMapPosition, List<CarCoordinates> mapDatasOpponents)
        {
            // A new array is made on every call, so arrays returned earlier are not changed by
            // later calls. The early returns below leave both flags false and do not update the
            // LED dictionary.
            CarLeftAndRight = new bool[2];
            if (playerMapPosition == null || mapDatasOpponents == null)
            {
                return CarLeftAndRight;
            }
            if (mapDatasOpponents.Count == 0)
            {
                return CarLeftAndRight;
            }
            if (playerMapPosition.Angle == null)
            {
                return CarLeftAndRight;
            }

            // Only one correction is applied: -30 becomes 330 and 400 becomes 40, but -400 only
            // becomes -40.
            if (playerMapPosition.Angle < 0)
            {
                playerMapPosition.Angle += 360;
            }
            if (playerMapPosition.Angle > 360)
            {
                playerMapPosition.Angle -= 360;
            }
            foreach (CarCoordinates opponent in mapDatasOpponents)
            {
                // An opponent more than 3 units above or below the player is ignored.
                diffZ = GetRelativeAxePosition(playerMapPosition.Z, opponent.Z);
                if (diffZ > 3 || diffZ < -3)
                {
                    continue;
                }

                relativeX = GetRelativeAxePosition(playerMapPosition.X, opponent.X);
                if (relativeX > distanceMin || relativeX < -distanceMin)
                {
                    continue;
                }

                relativeY = GetRelativeAxePosition(playerMapPosition.Y, opponent.Y);
                if (relativeY > distanceMin || relativeY < -distanceMin)
                {
                    continue;
                }
                // An opponent with no heading is treated as parallel to the player, and that
                // heading is written back onto the caller's object.
                if (opponent.Angle == null)
                {
                    opponent.Angle = playerMapPosition.Angle;
                }
                else
                {
                    if (opponent.Angle < 0)
                    {
                        opponent.Angle += 360;
                    }
                    else if (opponent.Angle > 360)
                    {
                        opponent.Angle -= 360;
                    }
                }

                // The order matters. The footprint is first rotated about its own centre, then
                // placed at the relative offset, and finally rotated around the player so that the
                // player's heading lines up with the side zones. Matrix.Rotate takes degrees.
                gpOpponent = new GraphicsPath();
                gpOpponent.AddRectangle(otherCar);
                m = new Matrix();
                m.Rotate((float)opponent.Angle);
                gpOpponent.Transform(m);
                m = new Matrix();
                m.Translate(relativeX, relativeY);
                gpOpponent.Transform(m);
                m = new Matrix();
                m.Rotate(-(float)playerMapPosition.Angle);
                gpOpponent.Transform(m);
                // GetBounds returns the axis-aligned box around the rotated footprint. For a car
                // turned at an angle, this box is larger than the car itself.
                RectangleF bounds = gpOpponent.GetBounds();

                if (bounds.IntersectsWith(leftSide))
                {
                    CarLeftAndRight[0] = true;
                }
                if (bounds.IntersectsWith(rightSide))
                {
                    CarLeftAndRight[1] = true;
                }
                // Once both sides are flagged, the remaining opponents cannot change the result,
                // so the loop stops.
                if (CarLeftAndRight[0] && CarLeftAndRight[1])
                {
                    break;
                }
            }
            // The flags are published only on the path that reaches the loop, including when every
            // opponent was filtered out.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, CarLeftAndRight[0]);
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, CarLeftAndRight[1]);
            return CarLeftAndRight;
        }
    }
}
