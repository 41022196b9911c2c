/*
 * Links one Class to one Round and holds that pair's settings: base gate, qualified number, ranked
 * order and wind. Each setter returns early on an unchanged value. Otherwise it raises change
 * notifications for itself and for every derived property that reads it, so bound views refresh.
 * The derived properties read through the Class, Round and Competition references, so those must
 * be set before they are read. Equivalent matches pairs by name, CopyFrom copies settings between
 * pairs, and NextClassRound finds the same class's pair in the following round.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using SelreLin.Core.Data;

namespace SelreLin.App.Data.Entities
{
    [Table("ClassRoundsInfo")]
    [Serializable]
    public class ClassRound : EntityBase, IOrderable
    {
        private int _OrderIndex;
        private int? _BaseGate;
        private int? _QualifiedNumber;
        private bool _OrderRanked;
        private bool _EnableWind;
        private int _ClassId;
        private Class _Class;
        private int _RoundInfoId;
        private Round _Round;

        public ClassRound() : base()
        {
        }

        /// <summary>
        /// Wind is enabled only through this constructor; the parameterless one leaves EnableWind
        /// false.
        /// </summary>
        public ClassRound(Class cls, Round round) : this()
        {
            Class = cls;
            Round = round;
            EnableWind = true;
        }

        public int OrderIndex
        {
            get { return _OrderIndex; }
            set
            {
                if (_OrderIndex == value) return;
                _OrderIndex = value;
                // OrderNumber and Order are computed from OrderIndex, so they are notified along
                // with it.
                OnPropertyChanged(nameof(OrderNumber));
                OnPropertyChanged(nameof(Order));
                OnPropertyChanged(nameof(OrderIndex));
            }
        }

        public int? BaseGate
        {
            get => _BaseGate;
            set
            {
                if (_BaseGate == value) return;
                _BaseGate = value;
                OnPropertyChanged(nameof(BaseGate));
            }
        }

        public int? QualifiedNumber
        {
            get { return _QualifiedNumber; }
            set
            {
                if (_QualifiedNumber == value) return;
                _QualifiedNumber = value;
                // EnableJumpingQualification turns true or false when QualifiedNumber becomes null
                // or non-null, so it is notified too.
                OnPropertyChanged(nameof(EnableJumpingQualification));
                OnPropertyChanged(nameof(QualifiedNumber));
            }
        }

        public bool OrderRanked
        {
            get { return _OrderRanked; }
            set
            {
                if (_OrderRanked == value) return;
                _OrderRanked = value;
                OnPropertyChanged(nameof(ActualOrderRanked));
                OnPropertyChanged(nameof(OrderRanked));
            }
        }

        public bool EnableWind
        {
            get { return _EnableWind; }
            set
            {
                if (_EnableWind == value) return;
                _EnableWind = value;
                OnPropertyChanged(nameof(EnableWind));
            }
        }

        [NotMapped]
        public int OrderNumber { get { return OrderIndex + 1; } }

        /// <summary>
        /// Without teams this is OrderIndex; with teams it is the class's GroupBib, or -1 when that
        /// is null.
        /// </summary>
        [NotMapped]
        public int Order { get { return !Class.Competition.EnableTeams ? OrderIndex : Class.GroupBib ?? -1; } }

        [NotMapped]
        public bool ActualOrderRanked { get { return OrderRanked && Class.ActualRanked; } }

        /// <summary>
        /// True only for a ranked class in a round that is set, is not a trial, and has OrderIndex
        /// above 0, so never in the first round.
        /// </summary>
        [NotMapped]
        public bool AllowRankedStartingOrder { get { return Class.ActualRanked && Round is { Trial: false, OrderIndex: > 0 }; } }

        /// <summary>
        /// Reads Competition, which goes through Round, so both Class and Round must be set.
        /// </summary>
        [NotMapped]
        public bool EnableJumpingQualification { get { return QualifiedNumber != null && Class.ActualRanked && Competition.Type == CompetitionType.Individual; } }

        [ForeignKey(nameof(Class))]
        public int ClassId
        {
            get { return _ClassId; }
            set
            {
                if (_ClassId == value) return;
                _ClassId = value;
                OnPropertyChanged(nameof(ClassId));
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public virtual Class Class
        {
            get { return _Class; }
            set
            {
                // Every derived property that reads Class is notified, because a new class changes
                // their values.
                if (Equals(_Class, value)) return;
                _Class = value;
                OnPropertyChanged(nameof(Order));
                OnPropertyChanged(nameof(ActualOrderRanked));
                OnPropertyChanged(nameof(AllowRankedStartingOrder));
                OnPropertyChanged(nameof(EnableJumpingQualification));
                OnPropertyChanged(nameof(Jumps));
                OnPropertyChanged(nameof(Class));
            }
        }

        [ForeignKey(nameof(Round))]
        public int RoundInfoId
        {
            get { return _RoundInfoId; }
            set
            {
                if (_RoundInfoId == value) return;
                _RoundInfoId = value;
                OnPropertyChanged(nameof(RoundInfoId));
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public virtual Round Round
        {
            get { return _Round; }
            set
            {
                // Same pattern as Class: properties computed from Round, including Competition and
                // Jumps, are notified.
                if (Equals(_Round, value)) return;
                _Round = value;
                OnPropertyChanged(nameof(AllowRankedStartingOrder));
                OnPropertyChanged(nameof(Competition));
                OnPropertyChanged(nameof(EnableJumpingQualification));
                OnPropertyChanged(nameof(Jumps));
                OnPropertyChanged(nameof(Round));
            }
        }

        [NotMapped]
        public Competition Competition { get { return Round.Competition; } }
        [NotMapped]
        public IEnumerable<Jump> Jumps { get { return Round.Jumps.Where(x => x.Competitor.Class == Class); } }

        public bool Equivalent(Class cls, Round round)
        {
            // A null name on either argument gives false before this pair's own Class and Round
            // are compared by name (and hill for the class).
            if (cls.Name == null || round.Name == null) return false;
            return Class.Equivalent(cls.Name, cls.Hill) && Round.Equivalent(round.Name);
        }

        public bool Equivalent(ClassRound classRound)
        {
            return Equivalent(classRound.Class, classRound.Round);
        }

        public void CopyFrom(ClassRound from)
        {
            // Only these three settings are copied; EnableWind, OrderIndex and the Class and Round
            // links stay as they are.
            BaseGate = from.BaseGate;
            QualifiedNumber = from.QualifiedNumber;
            OrderRanked = from.OrderRanked;
        }

        public ClassRound NextClassRound()
        {
            // Searches the class's pairs for the round one step later, for example
            // Round.OrderIndex 2 finds the pair whose round has OrderIndex 3. It returns null when
            // there is none.
            return Class.ClassRounds.FirstOrDefault(x => x.Round.OrderIndex == Round.OrderIndex + 1);
        }
    }
}
