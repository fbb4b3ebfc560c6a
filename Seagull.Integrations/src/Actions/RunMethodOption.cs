namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// Run methods of an action group by what they mean for the variables of its steps: a group that
    /// runs its steps once, in order, gives the field variables of the record sets before a step.
    /// </summary>
    public static class RunMethodOption
    {
        public const ActionGroupRunMethod RunOnce = ActionGroupRunMethod.Sequential;
    }
}
