/*
 * Drives a logged-in phone session through the action plan routes: it opens the task list, checks
 * that a seeded task is listed, opens that task's drawer, then goes back and opens the add-task
 * page from the Options menu.
 */
using Xunit;

namespace GEOS.Tests
{
    // APM: the action plans mock-up, reached by its routes only.
    public class ApmTests
    {
        [Fact]
        public void ActionPlanTasksAreBrowsedAndTheAddTaskPageOpens()
        {
            using var phone = new PhoneSession();
            phone.LogIn();
            var screen = phone.Do("go APMPage", "tap Action Plans List");
            Assert.Contains("== APListManager", screen);
            Assert.Contains("AP24.0001 Task 2", screen);

            screen = phone.Do("tap AP24.0001 Task 2");
            Assert.Contains("== AP_TaskDrawerManager", screen);
            Assert.Contains("Define training procedure", screen);

            screen = phone.Do("back", "tap Options", "answer Add Task");
            Assert.Contains("== AP_AddTask", screen);
        }
    }
}
