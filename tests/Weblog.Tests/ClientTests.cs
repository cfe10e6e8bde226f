/*
 * Tests the static EventService helper and the VisualStateSetter attached property on their own,
 * without starting the application.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using Silverlight.Weblog.Client.CoreBL.EventAggregator;
using Silverlight.Weblog.Client.CoreBL.VSM;
using Silverlight.Weblog.Client.DAL.Events;
using Xunit;

namespace Weblog.Tests
{
    public class ClientTests
    {
        [Fact]
        public void EventServicePublishesToSubscribersUntilUnsubscribed()
        {
            // The aggregator is a static member of each closed generic type, so it must be
            // assigned before Subscribe or Publish is called.
            EventService<GoToBlogPostPermlinkEvent>.EventAggregator = new EventAggregator();
            List<string> got = new List<string>();
            EventService<GoToBlogPostPermlinkEvent>.Subscribe<GoToBlogPostPermlinkEvent, string>(got.Add);
            EventService<GoToBlogPostPermlinkEvent>.Publish<GoToBlogPostPermlinkEvent, string>("first");
            // A delegate to the same method on the same list matches the earlier subscription and
            // removes it, so "second" is never received.
            EventService<GoToBlogPostPermlinkEvent>.Unsubscribe<GoToBlogPostPermlinkEvent, string>(got.Add);
            EventService<GoToBlogPostPermlinkEvent>.Publish<GoToBlogPostPermlinkEvent, string>("second");
            Assert.Equal(new[] { "first" }, got);
        }

        [Fact]
        public void EventServiceRejectsATypeThatIsNoCompositePresentationEvent()
        {
            new EventService<NavigateToBlogPostEvent>();
            // A type argument that is not a composite presentation event makes the constructor
            // throw exactly System.Exception.
            Assert.Throws<Exception>(() => new EventService<string>());
        }

        [Fact]
        public void VisualStateSetterMovesTheControlToTheState()
        {
            Control control = new Control();
            VisualStateGroup group = new VisualStateGroup();
            group.States.Add(new VisualState { Name = "Normal" });
            group.States.Add(new VisualState { Name = "Expanded" });
            VisualStateManager.GetVisualStateGroups(control).Add(group);

            VisualStateSetter.SetState(control, "Expanded");
            Assert.Equal("Expanded", group.CurrentState.Name);
            // An empty name leaves the control in its current visual state, yet the attached value
            // is still stored as given.
            VisualStateSetter.SetState(control, "");
            Assert.Equal("Expanded", group.CurrentState.Name);
            Assert.Equal("", VisualStateSetter.GetState(control));
        }
    }
}
