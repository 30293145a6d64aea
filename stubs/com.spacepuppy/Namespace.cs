// Stand-in for the com.spacepuppy framework: AchievementStats names the namespace and uses nothing of it.
namespace com.spacepuppy
{
}
