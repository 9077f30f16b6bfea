/*
 * Shows queued wave announcements one at a time as a centered line of text that fades in, holds
 * and fades out. AddMessage only enqueues. Update runs once per frame: when nothing is showing it
 * starts the next queued message, and otherwise it advances a four-step fade state machine driven
 * by step and timer. Draw renders the current message with the alpha that Update computed. Each
 * enum value's integer indexes the messages array, so the two lists must stay in the same order.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace PhysCoop
{
    public class AnimatedTextManager
    {
        /// <summary>
        /// Order matters: each value's integer is the index into messages, and Null (0) means no
        /// message is showing.
        /// </summary>
        public enum AnimatedMessage { Null, WaveCompleted, FinalWave, WaveFailed, 
                                                Wave1, Wave2, Wave3, Wave4, Wave5, 
                                            Wave6, Wave7, Wave8, Wave9, Wave10};

        string[] messages = { "",       "Wave Completed", "Final Wave", "Wave Failed",
                                        "Wave 1", "Wave 2", "Wave 3", "Wave 4", "Wave 5", 
                                        "Wave 6", "Wave 7", "Wave 8", "Wave 9", "Wave 10"};

        const int fadeTime = 30;

        int step = 0;
        int timer = 0;
        /// <summary>
        /// Capacity 2 is only the starting size; the queue grows, so any number of messages can
        /// wait.
        /// </summary>
        Queue<AnimatedMessage> messageQueue = new Queue<AnimatedMessage>(2);

        AnimatedMessage currentMessage;

        ScreenManager screenManager;
        GameplayScreen screen;

        Viewport vp;

        Color textColor;

        public AnimatedTextManager(ScreenManager sm, GameplayScreen scr)
        {
            screenManager = sm;
            screen = scr;

            vp = screenManager.GraphicsDevice.Viewport;
        }

        public void AddMessage(AnimatedMessage message)
        {
            messageQueue.Enqueue(message);
        }

        public void Update()
        {
            // are we already running an animation?
            if (currentMessage != AnimatedMessage.Null)
            {
                // The countdown runs before the switch, so a timer value set in one step starts
                // being consumed on the next frame.
                if (timer > 0)
                    timer--;

                switch (step)
                {
                    //Fade IN
                    case 0:
                        textColor = new Color(227, 253, 218, 0);
                        timer = fadeTime;
                        step++;
                        break;
                    case 1:
                        if (timer > 0)
                        {
                            // Alpha rises linearly as timer counts down: with fadeTime 30, timer
                            // 15 gives (1 - 0.5) * 255 = 127.
                            textColor.A = (byte)((1f - ((float)timer / (float)fadeTime)) * 255f);
                        }
                        else
                        {
                            timer = 180; //3 seconds
                            step++;
                        }
                        break;

                    // Wait
                    case 2:
                        if (timer <= 0)
                        {
                            timer = fadeTime;
                            step++;
                        }
                        break;

                    // FADE OUT
                    case 3:
                        if (timer > 0)
                        {
                            // Mirror of the fade-in: timer 15 gives 127 again. Reaching 0 clears
                            // currentMessage, so the following Update can dequeue the next
                            // message.
                            textColor.A = (byte)(((float)timer / (float)fadeTime) * 255f);
                        }
                        else
                            currentMessage = AnimatedMessage.Null;
                        break;
                }
            }
            // if not, check what the user has queued
            else if (messageQueue.Count > 0)
            {
                // Resetting timer and step makes step 0 on the next frame rebuild textColor with
                // zero alpha.
                currentMessage = messageQueue.Dequeue();
                timer = 0;
                step = 0;

                screen.soundBank.PlayCue("NewMessage");
            }
        }

        public void Draw(SpriteBatch spriteBatch, SpriteFont font)
        {
            
            if (currentMessage != AnimatedMessage.Null)
            {
                Vector2 TextPosition = new Vector2(vp.TitleSafeArea.Center.X, vp.TitleSafeArea.Bottom - 64);
                // Using half the measured size as the origin centers the text on TextPosition, 64
                // pixels above the bottom of the title-safe area.
                Vector2 orginText = font.MeasureString(messages[(int)currentMessage]) * 0.5f;

                spriteBatch.DrawString(font, messages[(int)currentMessage], TextPosition, textColor, 0, orginText, 1.25f, SpriteEffects.None, 0f);
            }
        }
    }
}
