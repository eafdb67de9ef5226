/*
 * Models a floor segment that speeds up what touches it. calculateConstants derives the direction,
 * unit normal, midpoint, half-extents and push vector from the endpoints. colide snaps a point
 * that has just crossed the line back onto it and adds that push. The neighbour links set lim
 * flags when this segment is joined to another type-1 line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace LineRiderSL
{
    public class FloorAcc : FloorBase
    {
        #region VARIABLES LOCALES
        private static double ACC=0.10f;
        private double accx=0;
        private double accy=0;
        #endregion
        public override void calculateConstants() {
            dx = (x2-x1);
            dy = (y2-y1);
            C = dy*x1-dx*y1;
            double sqrDist = Math.Pow(dx, 2)+Math.Pow(dy, 2);
            invSqrDis = 1f/sqrDist;
            dst = Math.Sqrt(sqrDist);
            invDst = 1f/(dst);
            nx = dy*invDst*(inv?1:-1);
            ny = dx*invDst*(inv?-1:1);
            x = x1+dx*0.5f;
            y = y1+dy*0.5f;
            hx = Math.Abs(dx)*0.5f;
            hy = Math.Abs(dy)*0.5f;
            // The inv signs cancel, so the push is always about 0.1 along the unit vector from
            // (x2,y2) to (x1,y1). For (0,0)-(10,0), accx is -0.1 and accy is 0.
            accx = ny*ACC*(inv?1:-1);
            accy = nx*ACC*(inv?-1:1);
            LIM = Math.Min(0.25f, FloorBase.zone/dst);
        }
        public override void addPrevLine(FloorBase line, bool extend) {
            // lim holds two flags: a prev neighbour adds 1, a next neighbour adds 2, and both
            // together give 3.
            if(extend && line.type == 1) {
                switch(lim) {
                case 0: lim = 1; break;
                case 2: lim = 3; break;
                }
            }
            prevLine = line.name;
        }
        public override void addNextLine(FloorBase line, bool extend) {
            if(extend && line.type == 1) {
                switch(lim) {
                case 0: lim = 2; break;
                case 1: lim = 3; break;
                }
            }
            nextLine = line.name;
        }
        public override bool colide(Point dot) {
            double px = dot.x-x1;
            double py = dot.y-y1;
            // e is the signed distance from the line along the normal. s is the projection as a
            // fraction of the segment, 0 at (x1,y1) and 1 at (x2,y2).
            double e = (nx*px+ny*py);
            double s = (px*dx+py*dy)*invSqrDis;
            if(dot.dx*nx+dot.dy*ny > 0) {
                if(e > 0 && e < FloorBase.zone && s >= _lim1 && s <= _lim2) {
                    dot.x -= e*nx;
                    dot.y -= e*ny;
                    dot.vx = dot.vx+ny*dot.friction*e*((dot.vx < dot.x)?1:-1)+accx;
                    dot.vy = dot.vy-nx*dot.friction*e*((dot.vy < dot.y)?-1:1)+accy;
                    return true;
                }
            }
            return false;
        }
        public FloorAcc(double _x1, double _y1, double _x2, double _y2, bool _inv, double _lim) : base(_x1, _y1, _x2, _y2) {
            type = 1;
            inv = _inv;
            // The constants are computed after inv is set, because the sign of the normal depends
            // on it.
            calculateConstants();
            lim = Double.IsNaN(_lim) ? 0 : (int)_lim;
        }
    }
}
