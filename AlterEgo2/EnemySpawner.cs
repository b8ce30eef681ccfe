/*
 * Counts frames for one enemy. From frame 241 it draws a ghost of the enemy at its start position,
 * fading in, and at frame 300 it puts the enemy back at its start position and velocity, once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AlterEgo2
{
    // Brings a killed enemy back at its start
    public class EnemySpawner
    {
        const int RespawnTime = 300;
        const int ShowTime = 60;

        public GameObject enemy;
        public bool isDead;
        int count;

        public EnemySpawner(GameObject enemy)
        {
            this.enemy = enemy;
        }

        public void Update(GameTime gameTime)
        {
            count++;
            if (count >= RespawnTime && !isDead)
            {
                enemy.position = enemy.startPosition;
                enemy.velocity = enemy.startVelocity;
                enemy.Update(gameTime);
                isDead = true;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Alpha rises from 0 after frame 240 to 0.5 at 300; for example, count 270 gives 30 /
            // 60 * 0.5 = 0.25.
            if (count > RespawnTime - ShowTime)
            {
                enemy.sprite.Draw(spriteBatch, enemy.startPosition, (count - RespawnTime + ShowTime) / (float)ShowTime * 0.5f);
            }
        }
    }
}
