/*
 * Puts the TLQ top bar into its starting state. The preloader is hidden, the contribution view
 * shows zero against the challenge goal, the timer shows the time left, and the help button and
 * progress bar are shown. A progress bar flow is created through the injected context and started
 * on the given runner with progress 0. That flow runs on its own while Execute only waits for the
 * bar to become visible. Init must be called first, since every view and the response data come
 * from it.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.TLQ.Components;
using PearlsPeril.Backend;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    public class AdventureClubsTLQShowTopBarWithoutAnimatingClubProgress
    {
        [Inject]
        public IContext context;

        private AdventureClubsTLQBaseComponentView topBarPreloader;
        private AdventureClubsTLQOverallContributionView contributionView;
        private AdventureClubTLQTimerView timerView;
        private AdventureClubsTLQHelpButton helpButton;
        private AdventureClubsTLQProgressBarView progressBar;
        private IAdventureClubsTLQCoroutineRunner coroutineRunner;
        private AdventureClubsTlqResponseData tlqData;
        
        public AdventureClubsTLQShowTopBarWithoutAnimatingClubProgress() { }

        public AdventureClubsTLQShowTopBarWithoutAnimatingClubProgress Init(IAdventureClubsTLQCoroutineRunner coroutineRunner, 
            AdventureClubsTLQOverallContributionView contributionView, 
            AdventureClubTLQTimerView timerView,
            AdventureClubsTLQHelpButton helpButton,
            AdventureClubsTLQProgressBarView progressBar,
            AdventureClubsTLQBaseComponentView topBarPreloader,
            AdventureClubsTlqResponseData tlqData)
        {
            this.coroutineRunner = coroutineRunner;
            this.contributionView = contributionView;
            this.timerView = timerView;
            this.helpButton = helpButton;
            this.progressBar = progressBar;
            this.topBarPreloader = topBarPreloader;
            this.tlqData = tlqData;
            return this;
        }

        public IEnumerator Execute()
        {
            topBarPreloader.Hide();

            contributionView.Show().UpdateWithData(0, tlqData.challenge.goal);
            timerView.Show(tlqData.challenge.TimeLeft());
            helpButton.Show();

            progressBar.Show();
            // The null timer and null scroll action link no unlimited-energy timer, and the 0
            // replaces the challenge contribution as the animation target.
            coroutineRunner.StartCoroutine(context.Create<AdventureClubsTLQUpdateProgressBarFlow>().Init(progressBar, null, 0, null).Execute());
            yield return progressBar.Await(AdventureClubsTLQBaseComponentView.Visibility.Visible);
        }
    }
}
