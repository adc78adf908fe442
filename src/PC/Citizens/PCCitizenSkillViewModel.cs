using VM.MVVM;

namespace PC.Citizens
{
    /// <summary>
    /// View model of one tribe skill: the skill and the tribe's instance of it (null while the
    /// tribe has not learned it), handed to its views whenever it is set.
    /// </summary>
    public class PCCitizenSkillViewModel : MVVMGenericDefaultViewModel<PCCitizenSkillViewModel.SkillData>
    {
        /// <summary>
        /// A skill with the tribe's instance of it.
        /// </summary>
        public class SkillData
        {
            public PCCitizenSkill Skill { get; }
            public PCCitizenSkillInstance SkillInstance { get; }

            public SkillData(PCCitizenSkill skill, PCCitizenSkillInstance skillInstance)
            {
                Skill = skill;
                SkillInstance = skillInstance;
            }
        }

        public PCCitizenSkill Skill => Model?.Skill;

        public override void Set(SkillData model)
        {
            base.Set(model);
            this.SetViews();
        }
    }
}
