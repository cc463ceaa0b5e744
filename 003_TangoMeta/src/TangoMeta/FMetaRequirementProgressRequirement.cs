/*
 * Base for requirements that report a target count and current progress.
 */
namespace TangoMeta {
  public abstract class FMetaRequirementProgressRequirement : FMetaRequirement {
    public abstract int GetCount();
    public abstract int GetProgress(FMetaRequirementData data);
  }
}
