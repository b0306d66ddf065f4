/*
 * Holds the settings a user picks for a position-reporting profile: the wanted profile, a motion
 * interval, a GSM interval and several flags. It derives the profile actually used from how these
 * values combine, and builds a short text summary from it.
 */
using System;
using System.ComponentModel;
using Solvario;

namespace Level
{
    public partial class C7
    {
        #region UniProfile
        public partial class UniProfile:Solvario.Notifying
        {

            private P _profile = P.Simple;
            private ushort _tgsm = 0;
            private byte _measure = 0;
            private bool _online = false;
            private bool _rides = false;
            private bool _tmsend = false;
            private bool _moreGsm;
            private bool _standby;
            private bool _points;
            private bool _carMode;
            private bool _dualPro;
            private bool _leanDet;
            private bool _debug;

            [DisplayAttribute("New configuration","Nová konfigurace")]
            public Embedded Create
            {
                get { return _create; }
                set { _create = value; }
            }

            [DisplayAttribute("Desired Profile","Žádaný profil")]
            [GridAttribute(Refresh="ProfileString,Motion")]
            public P Wanted
            { 
                get { return _profile;} 
                set { Set("Profile",ref _profile,value);}
            }

            [System.ComponentModel.Browsable(false)]
            public P DefaultProfile
            {
                get
                {
                    // With motion interval 0 the default is Simple, 1–2 gives Track, 3–14 gives
                    // Fast, and 15 or more gives Motion.
                    return 0 == _motion ? P.Simple : (_motion < 15 ? (_motion>2 ? P.Fast:P.Track):P.Motion);
                }
            }

            [System.ComponentModel.Browsable(false)]
            public P Profile
            {
                get
                {
                    // A wanted Track is always kept. Otherwise the profile is derived. For
                    // example, wanted Simple with motion 10, GSM 20 and no tmsend fails every
                    // earlier test and ends as Motion.
                    if (P.Track == _profile) return P.Track;
                    if (_motion == 0) return P.Simple;
                    if (_motion <= 4 && _tgsm == 0 && !_tmsend)
                        return _motion > 1 || _profile == P.Fast ? P.Fast:P.Track;
                    if (P.Simple != _profile) return _profile;
                    if (_motion < 15 && (_motion < 5 || _tgsm < 15) && (!_tmsend || _motion <= 1))
                        return _motion > 2 ? P.Fast : P.Track;
                    return P.Motion;
                }
            }

            [DisplayAttribute("Selected Profile","Vybraný profil")]
            public string ProfileString
            {
                get 
                {
                    P p = Profile;
                    ushort g = Gsm;
                    return Lang.lfmt("{0} {1}{2}{3},{4},{5}:{6:D2}{7}",
                        p,
                        (p != DefaultProfile && (0==g || (p==P.Fast && 1==_motion))) ? (P.Motion == p ? "M":(P.Fast == p ? "F" :"")):"",
                        (p==P.Simple) ? 0:((p==P.Track) ? 1:_motion),
                        (0==g || 0==_motion) ? "":(P.Motion ==p ? "x"+(Gsm/_motion):"/"+Gsm),
                        Always,
                        (byte)Math.Floor(Start), (byte)((Start-Math.Floor(Start))*4),
                        (0==Measure) ? "":","+Measure
                        );
                }
            }

            [DisplayAttribute("Interval of positions when in motion [minutes]","Interval pozic při pohybu [minut]")]
            [GridAttribute(Refresh="Profile,ProfileString")]
            public ushort Motion
            { 
                get { return P.Track==_profile ? (ushort)1:_motion;} 
                // Values up to 55 are kept as given; larger ones round down to a multiple of 5, so
                // 62 becomes 60.
                set { Set("Motion",ref _motion,value<=55 ? value:(ushort)(value-value%5));}
            }
            
            [DisplayAttribute("Interval of GSM starts in motion [minutes]","Interval zapínání GSM při pohybu [minuty]")]
            [GridAttribute(Refresh="ProfileString")]
            public ushort Gsm
            { 
                get 
                { 
                    // A nonzero interval is raised to at least 5 outside Track. Under Track it
                    // rounds down to a multiple of Motion: with motion 2 and GSM 7 the result is
                    // 6.
                    return (ushort)(0==_tgsm ? 0 :
                                        P.Track != Profile ? Math.Max((ushort)5,_tgsm):
                                            0==Motion ? 0: (_tgsm/Motion*Motion)
                                          );
                } 
                set { Set("Gsm",ref _tgsm,value);}
            }
        } // class UniProfile : Solvario.Notifying
        #endregion UniProfile
    }
}
