/// <summary>
/// Names three compute paths: GPU, Unity jobs, or plain C#.
/// </summary>
public enum EComputeMode
{
    GPU = 0,
    CPU_UsingJobsSystem = 1,
    CPU_CSharp = 2
}
