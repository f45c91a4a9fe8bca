/*
 * Bit flags for the events a trigger reacts to. Create and Change can be combined.
 */
using System;

namespace Valvofen.Client.Workflow.Enums
{
    [Flags]
    public enum WorkflowTriggerEvents
    {
	    None = 0,
		Create = 0x1,
	    Change = 0x2
    }
}
