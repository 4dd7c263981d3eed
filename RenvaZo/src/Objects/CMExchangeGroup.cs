using System;
using System.Collections.Generic;
using System.Linq;

namespace RenvaZo.Objects
{
    /// <summary>
    /// A tree of groups under a TopLevel root; members are kept per node and merged on demand by
    /// AllMembers.
    /// </summary>
    public class CMExchangeGroup
    {
        public enum GroupTypes
        {
            DistributionList,
            DynamicDistributionList,
            Office365Group,
            PrivateDistributionList,
            TopLevel
        }

        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("CMExchangeGroup");

        private List<CMExchangeGroup> _exchangeGroups;

        /// <summary>
        /// Private so groups are built only through CreateTopLevelGroup and AddGroup.
        /// </summary>
        private CMExchangeGroup(string name, string smtpAddress, GroupTypes groupType, List<CMRecipient> members, bool IsDesktopMailMerge = false, bool isRecipientLevel = false)
        {
            Name = name ?? throw new ArgumentNullException("name");

            // Private lists and the root have no SMTP address of their own, so the name serves as
            // the Address.
            if (groupType == GroupTypes.PrivateDistributionList || groupType == GroupTypes.TopLevel)
            {
                Address = name;
            }
            else
            {
                Address = smtpAddress;
            }

            if (members == null)
            {
                throw new ArgumentNullException("members");
            }

            _members = new List<MailMergeRecipient>();
            foreach (var item in members)
            {
                MailMergeRecipient mmr = CMRecipient.GetMailMergeRecipientFrom(item);
                // Recipients with no email address are dropped here and never reach the merge.
                if (string.IsNullOrEmpty(mmr.EmailAddress) == false)
                {
                    _members.Add(mmr);
                }
            }

            GroupType = groupType;
            IsRecipientLevel = isRecipientLevel;
            _exchangeGroups = new List<CMExchangeGroup>();
            this.IsDesktopMailMerge = IsDesktopMailMerge;
        }

        public bool IsRecipientLevel { get; private set; }

        public bool IsDesktopMailMerge { get; private set; }

        /// <summary>
        /// Distribution List Name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Distribution List Alias
        /// </summary>
        public string Alias { get; private set; }

        /// <summary>
        /// Distribution List SMTP Address
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// Gets GroupType
        /// </summary>
        public GroupTypes GroupType { get; private set; }

        private List<MailMergeRecipient> _members { get; set; }

        #region Subs

        /// <summary>
        /// Gets List of MailMergeRecipient of this group
        /// </summary>
        public List<MailMergeRecipient> Members
        {
            // Distinct uses MailMergeRecipient equality, so duplicates collapse only as far as
            // that type defines equality.
            get
            {
                // Returns all members from the group only.
                return _members.Distinct().ToList();
            }
        }

        /// <summary>
        /// Gets List of MailMergeRecipient of this group and all of its subgroups
        /// </summary>
        public List<MailMergeRecipient> AllMembers
        {
            // Recursive walk with no cycle check; a group reachable from its own subgroups would
            // recurse without end.
            get
            {
                // This includes all CMRecipients that are members of the group as well as any members of a subgroup, and any subgroup of subgroup and so on and so on.
                List<MailMergeRecipient> CompleteMemberList = new List<MailMergeRecipient>();
                CompleteMemberList.AddRange(_members);

                foreach (CMExchangeGroup subGroup in _exchangeGroups)
                {
                    CompleteMemberList.AddRange(subGroup.AllMembers);
                }

                // excute .Distinct() because we could add the same user more than once.
                List<MailMergeRecipient> CopyCompleteMemberList = new List<MailMergeRecipient>();
                // Nested lists often share people, e.g. A in both a group and its subgroup is
                // returned once.
                foreach (MailMergeRecipient mailMergeRecipient in CompleteMemberList.Distinct().ToList())
                {
                    CopyCompleteMemberList.Add(mailMergeRecipient);
                }

                return CopyCompleteMemberList;
            }
        }

        public List<CMExchangeGroup> SubGroups
        {
            get
            {
                // Returns all sub-groups from the group only.
                return _exchangeGroups.Distinct().ToList();
            }
        }

        public List<CMExchangeGroup> AllSubGroups
        {
            get
            {
                // This includes all the CMExchangeGroups;
                List<CMExchangeGroup> CompleteSubGroupList = new List<CMExchangeGroup>();
                CompleteSubGroupList.AddRange(_exchangeGroups);

                foreach (CMExchangeGroup subGroup in _exchangeGroups)
                {
                    CompleteSubGroupList.AddRange(subGroup.AllSubGroups);
                }

                // A group reached through two parents is listed once.
                return CompleteSubGroupList.Distinct().ToList();
            }
        }

        public override string ToString()
        {
            return $"Name={Name} Type={GroupType} Members={Members.Count}";
        }

        #endregion Subs

        #region Methods

        /// <summary>
        /// Create a Top Level Group that serves as a base for all other group types
        /// </summary>
        public static CMExchangeGroup CreateTopLevelGroup(bool IsDesktopMailMerge = false)
        {
            // The root has no members and its IsDesktopMailMerge flag is copied to every group
            // later added beneath it.
            return new CMExchangeGroup("TopLevelGroup", "TopLevelGroup", GroupTypes.TopLevel, new List<CMRecipient>(), IsDesktopMailMerge);
        }

        public static CMExchangeGroup AddGroup(CMExchangeGroup targetGroup, string name, string smtpAddress, GroupTypes groupType, List<CMRecipient> members, bool isRecipientLevel)
        {
            if (targetGroup == null)
            {
                throw new ArgumentNullException("targetGroup");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Only private lists may lack an SMTP address; every other type needs one because it
            // becomes Address.
            if (groupType != GroupTypes.PrivateDistributionList && smtpAddress == null)
            {
                throw new ArgumentNullException("smtpAddress");
            }
            
            if (members == null)
            {
                members = new List<CMRecipient>();
            }

            // Duplicates are removed before conversion; the constructor also drops those with no
            // email.
            List<CMRecipient> UniqueMembers = members.Distinct().ToList();
            CMExchangeGroup addedCMExchangeGroup = new CMExchangeGroup(name, smtpAddress, groupType, UniqueMembers, targetGroup.IsDesktopMailMerge, isRecipientLevel);
            targetGroup._exchangeGroups.Add(addedCMExchangeGroup);

            // members.Count is the count before de-duplication and filtering, so it can exceed the
            // stored member count.
            Log.Debug($"CMExchangeGroup.AddGroup: targetGroup ({targetGroup.ToString()}). Added is {Enum.GetName(typeof(GroupTypes), groupType)} '{name}' ({smtpAddress}) with {members.Count} members to list of {targetGroup.SubGroups.Count} groups");

            return addedCMExchangeGroup;
        }

        /// <summary>
        /// Add Member to _members list
        /// </summary>
        public void AddMember(MailMergeRecipient member)
        {
            // Adds as given, with no empty-email filter or duplicate check; reads through Members
            // and AllMembers remove duplicates.
            _members.Add(member);
        }

        /// <summary>
        /// Add Members to _members list
        /// </summary>
        public void AddMembers(List<CMRecipient> members)
        {
            // Unlike the constructor, this keeps recipients with no email address.
            _members.AddRange(members.ConvertAll(new Converter<CMRecipient, MailMergeRecipient>(CMRecipient.GetMailMergeRecipientFrom)));
        }

        #endregion Methods
    }
}
